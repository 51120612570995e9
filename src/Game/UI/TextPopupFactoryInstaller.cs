/*
 * Registers one shared UITextPopFactory built from the serialized popup prefab and menu root,
 * passing an initial size of 5 in place of the constructor's default 10.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

public class TextPopupFactoryInstaller : MonoInstaller {
    [SerializeField]
    private TextPopup _textPopupPrefab;
    [SerializeField]
    private Transform _menuRoot;


    public override void InstallBindings(IContainer container) {
        container.Bind<UITextPopFactory>().AsSingle().WithArguments(this._textPopupPrefab,
                                                                    this._menuRoot,
                                                                    5);
    }
}
