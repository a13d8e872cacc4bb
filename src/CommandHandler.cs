/*
 * Runs IObservable actions one at a time from a reactive queue. The head of ActionQueue is
 * subscribed, and when it completes, errors or is cancelled it removes itself, which starts the
 * next head. Three constructor subscriptions do all the starting, and each is blocked while
 * suspend is true. ExecuteCommand only chooses where an action enters, and Suspend/Resume gate the
 * start of the next action without stopping the running one.
 */
using System.Collections.Generic;
using UniRx;
using Zenject;

public class CommandHandler
{
    public enum ExecuteType {
        DontExecuteWhenActionExist = 0,
        AddToQueue = 1,
        AddToQueueAsFirst = 2,
        CancelCurrentAndAddToQueueAsFirst = 3,
        FreeAction = 4
    }

    ReactiveCollection<IObservable<Unit>> ActionQueue;
    /// <summary>
    /// Holds the subscriptions of started queued actions so that CancelCurrentAndAddToQueueAsFirst
    /// can dispose them together; FreeAction subscriptions are not added here.
    /// </summary>
    CompositeDisposable cd;
    BoolReactiveProperty suspend;
    // 正在执行的行动，恢复时不再重复执行
    IObservable<Unit> running;

    /// <summary>
    /// Count == 1 on add means the queue was empty, so the new action starts at once; actions added
    /// behind a running head wait until it removes itself and the remove handler starts the new
    /// head.
    /// </summary>
    public CommandHandler() {
        suspend = new BoolReactiveProperty(false);

        ActionQueue = new ReactiveCollection<IObservable<Unit>>();

        cd = new CompositeDisposable();

        // 增加元素且当前队列中无待执行行动时执行
        ActionQueue.ObserveAdd().Where(_ => !suspend.Value && ActionQueue.Count == 1)
        .Subscribe(_ =>
        {
            (running = ActionQueue[0]).Subscribe(_ => { }, _ => { }).AddTo(cd);
        });

        // 删除元素且剩余行动数大于零时执行
        ActionQueue.ObserveRemove().Where(_ => !suspend.Value && ActionQueue.Count > 0)
        .Subscribe(_ =>
        {
            (running = ActionQueue[0]).Subscribe(_ => { }, _ => { }).AddTo(cd);
        });

        // 当接触暂停状态时会执行队列中的动作
        suspend.Where(a => !a && ActionQueue.Count > 0 && ActionQueue[0] != running)
        .Subscribe(_ => {
            (running = ActionQueue[0]).Subscribe(_ => { }, _ => { }).AddTo(cd);
        });
    }

    /// <summary>
    /// 运行行动
    /// </summary>
    /// <param name="observable">响应行动</param>
    /// <param name="executeType">行为执行方式</param>
    public void ExecuteCommand(IObservable<Unit> observable, ExecuteType executeType) {
        // This log is the innermost wrapper, and the queue subscriptions pass an empty error
        // handler, so a failing action is logged and dropped rather than thrown.
        observable = observable.DoOnError(e => { UnityEngine.Debug.Log(e); });
        switch (executeType)
        {
            case ExecuteType.DontExecuteWhenActionExist:
                // When any action is queued, the new one is silently discarded.
                if (ActionQueue.Count == 0) {
                    // The lambdas capture the variable, not its value, so when they run it holds
                    // the fully wrapped instance that was added to the queue, and Remove finds it.
                    observable = observable.DoOnCompleted(() => {
                        ActionQueue.Remove(observable);
                    })
                        .DoOnCancel(() => {
                            ActionQueue.Remove(observable);
                        })
                        .DoOnError(_ => {
                            ActionQueue.Remove(observable);
                        });
                    ActionQueue.Add(observable);
                }
                return;
            case ExecuteType.AddToQueue:

                observable = observable.DoOnCompleted(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnCancel(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnError(_ => {
                        ActionQueue.Remove(observable);
                    });

                ActionQueue.Add(observable);
                return;
            case ExecuteType.AddToQueueAsFirst:

                observable = observable.DoOnCompleted(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnCancel(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnError(_ => {
                        ActionQueue.Remove(observable);
                    });

                if (ActionQueue.Count > 0)
                {
                    // Index 1 is right behind the running head, so it runs next: [A running, B]
                    // becomes [A, new, B]. The add event sees Count > 1, so nothing starts early.
                    ActionQueue.Insert(1, observable);
                }
                else {
                    ActionQueue.Add(observable);
                }
                return;
            case ExecuteType.CancelCurrentAndAddToQueueAsFirst:

                // Suspending first keeps the add and remove handlers from starting anything while
                // the queue is rearranged.
                suspend.Value = true;
                // Disposing the head's subscription fires its DoOnCancel, which removes it from
                // the queue; the suspend flag keeps that removal from starting the next action.
                cd.Clear();

                observable = observable.DoOnCompleted(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnCancel(() => {
                        ActionQueue.Remove(observable);
                    })
                    .DoOnError(_ => { 
                        ActionQueue.Remove(observable);
                    });

                if (ActionQueue.Count > 0)
                {
                    ActionQueue.Insert(0, observable);
                }
                else {
                    ActionQueue.Add(observable);
                }

                // Flipping suspend back to false lets the suspend handler start the new head,
                // since it differs from running.
                suspend.Value = false;

                return;

            case ExecuteType.FreeAction:
                // Untracked by the queue, cd and suspend, so it runs alongside queued actions and
                // cannot be cancelled here.
                observable.Subscribe(_ => { }, _ => { });
                return;
        }
    }

    /// <summary>
    /// Only blocks starting further actions; the running one continues, and its removal does not
    /// start the next.
    /// </summary>
    public void Suspend() {
        suspend.Value = true;
    }

    /// <summary>
    /// Starts the head only if it is not already running, so an action begun before Suspend is not
    /// subscribed twice.
    /// </summary>
    public void Resume() {
        suspend.Value = false;
    }
}
