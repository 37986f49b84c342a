/*
 * Scene helpers for UI hooks. LoadNext wraps the build index modulo 3, so index 2 loads index 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public void LoadScene(string name) {
        SceneManager.LoadScene(name);
    }
    public void RestartScene() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void Quit() {
        Application.Quit();
    }

    public void LoadNext() {
        SceneManager.LoadScene((SceneManager.GetActiveScene().buildIndex + 1) % 3);
    }
}
