/*
 * Each published TwoChoiceMessage becomes a deferred observable, which is handed with its
 * ExecuteType to the injected CommandHandler. The dialog is built only when that observable is
 * subscribed to, and is destroyed when the subscription is disposed. Both choice buttons share one
 * observer, which emits a single value and then completes.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// 把 MessageBroker 发布的消息显示为对话框，按消息的 ExecuteType 交给 CommandHandler 排队。
/// 选择一项后关闭对话框，结束这条命令，再执行所选的动作。
/// </summary>
public class MessageManager : IInitializable
{
    public class TwoChoiceMessage
    {
        public string Message;
        public string ChoiceATitle;
        public Action ChoiceAAction;
        public string ChoiceBTitle;
        public Action ChoiceBAction;
        public CommandHandler.ExecuteType ExecuteType;
    }

    [Inject] private CommandHandler _ch;

    public void Initialize()
    {
        MessageBroker.Default.Receive<TwoChoiceMessage>()
            .Subscribe(message => _ch.ExecuteCommand(ShowTwoChoiceMessage(message), message.ExecuteType));
    }

    private IObservable<Unit> ShowTwoChoiceMessage(TwoChoiceMessage message)
    {
        // The body runs once per subscription, so each subscription builds its own dialog.
        return Observable.Create<Unit>(observer =>
        {
            // 对话框在切换场景时保留
            GameObject dialog = new GameObject("TwoChoiceMessage");
            GameObject.DontDestroyOnLoad(dialog);
            CreateText(dialog.transform, "Message", message.Message);
            CreateChoice(dialog, observer, "ChoiceA", message.ChoiceATitle, message.ChoiceAAction);
            CreateChoice(dialog, observer, "ChoiceB", message.ChoiceBTitle, message.ChoiceBAction);
            // Disposing removes the dialog together with its text and choices.
            return Disposable.Create(() => GameObject.Destroy(dialog));
        });
    }

    private void CreateChoice(GameObject dialog, IObserver<Unit> observer, string name, string title, Action action)
    {
        GameObject choice = CreateText(dialog.transform, name, title);
        choice.AddComponent<Image>();
        choice.AddComponent<Button>().onClick.AddListener(() =>
        {
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
            // A null action is skipped.
            action?.Invoke();
        });
    }

    private GameObject CreateText(Transform parent, string name, string text)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent);
        obj.AddComponent<Text>().text = text;
        return obj;
    }
}
