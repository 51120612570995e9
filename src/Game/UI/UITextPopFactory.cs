/*
 * Spawns pooled text popups under the menu root at a world position and returns each one to the
 * pool when its AnimationComplete event fires.
 */
using SBM.DependencyInjection.Factories;
using UnityEngine;

public class UITextPopFactory : MonoFactory<TextPopup> {
    private Transform _menuRoot;


    public UITextPopFactory(TextPopup prefab, Transform root, int initialSize = 10) : base(prefab, initialSize) {
        this._menuRoot = root;
    }

    private void OnTextPopupAnimationComplete(TextPopup popupInstance) {
        // Unsubscribing before Despawn keeps a reused instance from collecting duplicate handlers
        // and being despawned twice.
        popupInstance.AnimationComplete -= this.OnTextPopupAnimationComplete;

        this.Despawn(popupInstance);
    }

    public void CreateNewPopText(string text, Vector3 spawnPosition) {
        TextPopup newInstance = this.Spawn();
        newInstance.Transform.SetParent(this._menuRoot);
        // Scale is reset after SetParent, which by default keeps world scale and so can change the
        // local scale.
        newInstance.Transform.localScale    = Vector3.one;
        newInstance.AnimationComplete       += this.OnTextPopupAnimationComplete;
        newInstance.Transform.position = spawnPosition;
        newInstance.SetText(text);
    }

}
