/*
 * Builds one shared ValidRenderArea from a RectTransform and RectMask2D that are assigned in the
 * Inspector.
 */
using SBM.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.UI;

public class ValidRenderAreaInstaller : MonoInstaller
{
	#region Exposed Variables

	[SerializeField] private RectTransform _validRenderArea;
	[SerializeField] private RectMask2D _mask2D;

	#endregion Exposed Variables
	
	public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
	{
		// NonLazy creates the instance at install time rather than on first request.
		container.Bind<ValidRenderArea>().AsSingle().WithArguments(_validRenderArea, _mask2D).NonLazy();
	}
}
