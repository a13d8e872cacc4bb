/*
 * Zenject bindings for the game scene: an eagerly created LevelManager singleton exposed through
 * its interfaces, and GameSceneManager resolved from a component in the scene hierarchy.
 */
using Zenject;
using UnityEngine;
using UnityEngine.Advertisements;

[CreateAssetMenu(fileName = "GameSceneInstaller", menuName = "Installers/GameSceneInstaller")]
public class GameSceneInstaller : ScriptableObjectInstaller<GameSceneInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<LevelManager>().AsSingle().NonLazy();

        // LoadLevel and BlockInteractive inject the scene's GameSceneManager.
        Container.Bind<GameSceneManager>().FromComponentInHierarchy().AsSingle();
    }
}
