/*
 * Binds StartSceneManager.Settings as a singleton, which Zenject constructs with the asset's
 * TargetSceneIndex as its argument.
 */
using Zenject;
using UnityEngine;

[CreateAssetMenu(fileName = "StartSceneInstaller", menuName = "Installers/StartSceneInstaller")]
public class StartSceneInstaller : ScriptableObjectInstaller<StartSceneInstaller>
{
    public StartSceneManager.Settings StartSceneSettings;

    public override void InstallBindings()
    {
        Container.Bind<StartSceneManager.Settings>().AsSingle().WithArguments(StartSceneSettings.TargetSceneIndex);
    }
}
