/*
 * Copies each rendered image through TransitionMaterial when it is assigned, or unchanged
 * otherwise, also in edit mode.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class SimpleBlit : MonoBehaviour
{
    public Material TransitionMaterial;

    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (TransitionMaterial != null)
            Graphics.Blit(src, dst, TransitionMaterial);
        else
            Graphics.Blit(src, dst);
    }
}
