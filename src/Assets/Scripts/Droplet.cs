/*
 * A pickup that adds its modifier to the named attribute of a blob that touches it, then destroys
 * itself. On hitting a ground-mask layer, it swaps its drop visual for the splash visual and
 * removes its Rigidbody, so it stops moving where it landed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Droplet : MonoBehaviour {

    [SerializeField]
    private string AttributeName;
    [SerializeField]
    private int AttributeMod;

    [SerializeField]
    private LayerMask GroundMask;

    [SerializeField]
    private GameObject Drop;
    [SerializeField]
    private GameObject Splash;

    Rigidbody _rigidBody;

    void Awake() {
        _rigidBody = GetComponent<Rigidbody>();
        
        Drop.SetActive(true);
        Splash.SetActive(false);
    }

    public void Use(Blob blob) {
        blob.AddModAtt(AttributeName, AttributeMod);
        Destroy(gameObject);
    }

    void OnCollisionEnter(Collision collision) {
        // Same layer-mask membership test as Blob: any layer outside GroundMask is ignored.
        if (GroundMask != (GroundMask | (1 << collision.gameObject.layer))) {
            return;
        }
        Drop.SetActive(false);
        Splash.SetActive(true);
        Destroy(_rigidBody);
    }
    
}
