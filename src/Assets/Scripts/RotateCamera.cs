/*
 * While the right mouse button is held, yaws around world up by horizontal mouse movement;
 * unscaled time keeps the rotation speed independent of the game's time scale.
 */
using UnityEngine;

public class RotateCamera : MonoBehaviour
{
    [SerializeField]
    private float Sensitivity = 1;

    void Update()
    {
        if (!Input.GetMouseButton(1)) {
            return;
        }
        float mouseX = Input.GetAxisRaw("Mouse X");

        transform.Rotate(Vector3.up, mouseX * Sensitivity * Time.unscaledDeltaTime);
    }
}
