/*
 * Project-wide Zenject bindings whose settings are edited on this asset. Every service is a
 * singleton, the serialized settings are passed in through WithArguments, and all but
 * MessageManager are created eagerly at startup.
 */
using Zenject;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettingsInstaller", menuName = "Installers/GameSettingsInstaller")]
public class GameSettingsInstaller : ScriptableObjectInstaller<GameSettingsInstaller>
{
    [Serializable]
    public class SQLSettings
    {
        public SQLExecuteHandler.Settings SQLExecuteHandlerSettings;
        public SQLHandler.Settings SQLHandlerSettings;
    }

    public SQLSettings SQLSetting;
    public SQLHandler.SystemSQLTitles SystemSQLTitle;

    public Pay4399SdkManager.Settings P4399Settings;
    public ADInfo ADInfo;
    public ADLogicInfo ADLogicInfo;
    public TalkingDataController.Settings TalkingDataSettings;

    public override void InstallBindings()
    {
        Container.Bind<CommandHandler>().AsSingle().NonLazy();

        // 数据库相关的绑定
        Container.Bind<SQLExecuteHandler>().AsSingle().WithArguments(SQLSetting.SQLExecuteHandlerSettings).NonLazy();

        // SQLHandler receives both its own settings and the system title table, and can also be
        // resolved by any interface it implements.
        Container.BindInterfacesAndSelfTo<SQLHandler>().AsSingle().WithArguments(SQLSetting.SQLHandlerSettings, SystemSQLTitle).NonLazy();

        // Without NonLazy, this is built only when something first injects it.
        Container.BindInterfacesAndSelfTo<MessageManager>().AsSingle();

        // 广告插件
        Container.BindInterfacesAndSelfTo<ADManager>().AsSingle().WithArguments(ADInfo, ADLogicInfo).NonLazy();

        // TalkingData
        Container.BindInterfacesAndSelfTo<TalkingDataController>().AsSingle().WithArguments(TalkingDataSettings).NonLazy();
    }
}
