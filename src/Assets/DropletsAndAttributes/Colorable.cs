/*
 * Tints a set of renderers, and optionally a child sprite, with one serialized color. It refreshes
 * every frame, including in edit mode, so changes in the Inspector show at once. Mesh renderers
 * get the color through a shared MaterialPropertyBlock, so their materials stay unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Colorable : MonoBehaviour {
    [SerializeField]
    private Renderer[] Renderers;
    [SerializeField]
    private Color Color;
    [SerializeField]
    private string property = "_baseColor";
    [SerializeField]
    private bool IsSprite;
    MaterialPropertyBlock _materialPropertyBlock;

    void Update() {
        if (_materialPropertyBlock == null) {
            _materialPropertyBlock = new MaterialPropertyBlock();
        }
        Refresh();
    }

    public void SetColor(Color color) {
        Color = color;
        Refresh();
    }

    public void Refresh() {
        if (IsSprite) {
            // The true argument makes the search include inactive children too.
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
            spriteRenderer.color = Color;
        }
        if (Renderers == null) {
            return;
        }
        if (Renderers.Length == 0) {
            return;
        }
        foreach (var renderer in Renderers) {
            // The block is read back from each renderer first, so that renderer's other property
            // overrides are kept when only this color is set.
            renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetColor(property, Color);
            renderer.SetPropertyBlock(_materialPropertyBlock);
        }
        
    }
}
