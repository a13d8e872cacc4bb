// Replacement for UniRx, the Unity reactive extensions, on System.Reactive: the members the game calls, with
// the frame-based ones driven by the engine stand-in's frame loop and web responses delivered on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    /// <summary>
    /// Carries no index or value, unlike UniRx's add and remove events, which hold Index and Value;
    /// the same holds for CollectionRemoveEvent.
    /// </summary>
    public struct CollectionAddEvent<T> { }

    public struct CollectionRemoveEvent<T> { }

    public class ReactiveCollection<T> : Collection<T>
    {
        readonly Subject<CollectionAddEvent<T>> added = new Subject<CollectionAddEvent<T>>();
        readonly Subject<CollectionRemoveEvent<T>> removed = new Subject<CollectionRemoveEvent<T>>();

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => added;
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => removed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added.OnNext(new CollectionAddEvent<T>());
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            removed.OnNext(new CollectionRemoveEvent<T>());
        }
    }

    /// <summary>Emits its value on subscribe, then each change of value.</summary>
    public class BoolReactiveProperty : IObservable<bool>
    {
        readonly BehaviorSubject<bool> subject;
        public BoolReactiveProperty(bool initialValue = false) { subject = new BehaviorSubject<bool>(initialValue); }

        public bool Value
        {
            get => subject.Value;
            set { if (subject.Value != value) subject.OnNext(value); }
        }

        public IDisposable Subscribe(IObserver<bool> observer) => subject.Subscribe(observer);
    }

    /// <summary>
    /// Only Add and Clear: unlike UniRx's CompositeDisposable, it is not itself IDisposable, so it
    /// cannot be disposed or passed where an IDisposable is expected.
    /// </summary>
    public class CompositeDisposable
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();
        public void Add(IDisposable item) => disposables.Add(item);

        public void Clear()
        {
            var all = disposables.ToArray();
            disposables.Clear();
            foreach (var d in all) d.Dispose();
        }
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public class MessageBroker
    {
        public static MessageBroker Default { get; internal set; } = new MessageBroker();
        readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var s)) ((Subject<T>)s).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var s)) subjects[typeof(T)] = s = new Subject<T>();
            return (Subject<T>)s;
        }
    }

    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        /// <summary>Emits 0 after the given number of frames, then completes.</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount) => Rx.Create<long>(o =>
        {
            int left = dueTimeFrameCount;
            return Engine.OnFrame(() =>
            {
                if (--left > 0) return true;
                o.OnNext(0);
                o.OnCompleted();
                return false;
            });
        });

        /// <summary>Runs the coroutine on the frame loop: to its first yield at once, then a step a frame.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) => Rx.Create<Unit>(o =>
        {
            var e = coroutine();
            bool Step()
            {
                // The yielded value is never read, so every yield, including WaitForSeconds or a
                // nested enumerator, waits exactly one frame; Unity instead waits as long as the
                // yielded object asks.
                if (e.MoveNext()) return true;
                o.OnNext(Unit.Default);
                o.OnCompleted();
                return false;
            }
            return Step() ? Engine.OnFrame(Step) : Disposable.Create(() => { });
        });
    }

    public static class ObservableExtensions
    {
        /// <summary>Subscribes; an error is logged, not thrown.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(_ => { });

        /// <summary>
        /// An error passed to this overload is logged, whereas UniRx's Subscribe without an onError
        /// handler rethrows it.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext, e => Debug.Log(e), () => { });

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError, () => { });

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) => Rx.Do(source, _ => { }, onError);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe) => Rx.Defer(() => { onSubscribe(); return source; });
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);

        /// <summary>Runs onCancel when the subscription is disposed before the sequence ends.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) => Rx.Create<T>(o =>
        {
            bool ended = false;
            var subscription = source.Subscribe(o.OnNext, e => { ended = true; o.OnError(e); }, () => { ended = true; o.OnCompleted(); });
            return Disposable.Create(() =>
            {
                subscription.Dispose();
                if (!ended) { ended = true; onCancel(); }
            });
        });

        /// <summary>A timeout error is delivered on the frame loop.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Rx.ObserveOn(Rx.Timeout(source, dueTime), Engine.Context);

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) => Rx.Create<T>(o =>
            source.Subscribe(x =>
            {
                int left = frameCount;
                Engine.OnFrame(() =>
                {
                    if (--left > 0) return true;
                    o.OnNext(x);
                    return false;
                });
            }, o.OnError, o.OnCompleted));

        /// <summary>Emits the value now, then each frame in which it has changed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class => Rx.Create<TProperty>(o =>
        {
            var last = propertySelector(source);
            o.OnNext(last);
            // This frame action always returns true, so the sequence never completes; UniRx's
            // version completes once a Unity object source is destroyed.
            return Engine.OnFrame(() =>
            {
                var value = propertySelector(source);
                if (!EqualityComparer<TProperty>.Default.Equals(value, last)) o.OnNext(last = value);
                return true;
            });
        });

        public static TaskAwaiter<T> GetAwaiter<T>(this IObservable<T> source) => source.ToTask().GetAwaiter();

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposed when the component's GameObject is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            // The disposable is added even when the object is already destroyed, and it is then
            // never disposed; UniRx disposes it at once in that case.
            component.gameObject.disposeOnDestroy.Add(disposable);
            return disposable;
        }
    }

    public static class ObservableWebRequest
    {
        /// <summary>The response, or the error, is delivered on the frame loop.</summary>
        public static IObservable<WebResponse> GetResponseAsObservable(this WebRequest request) =>
            Rx.ObserveOn(Rx.FromAsync(request.GetResponseAsync), Engine.Context);
    }
}
