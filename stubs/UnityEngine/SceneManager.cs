// Stand-in for Unity's scene manager, over the build's scene names the host gives.
using System;

namespace UnityEngine.SceneManagement;

public record struct Scene(string name, int buildIndex);

public static class SceneManager {
    public static string[] BuildScenes = { };
    public static event Action<Scene> sceneLoaded;
    static int _active;

    public static Scene GetActiveScene() => new(BuildScenes[_active], _active);

    public static void LoadScene(string sceneName) {
        int index = Array.IndexOf(BuildScenes, sceneName);
        // An unknown name is ignored here; Unity logs an error.
        if (index >= 0) {
            LoadScene(index);
        }
    }

    public static void LoadScene(int sceneBuildIndex) {
        Engine.Clear();
        _active = sceneBuildIndex;
        sceneLoaded?.Invoke(GetActiveScene());
    }
}
