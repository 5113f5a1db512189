/*
 * Defines a stack that reports Push, Pop and Clear in two ways. An OnChanged event carries a
 * snapshot of the contents and the item involved. Observers registered through Subscribe get
 * OnNext for pushes and pops and OnCompleted for clears. Disposing the returned Unsubscriber
 * removes its observer from the shared set. StackObserver turns each observer callback into an
 * OnChanged event with empty arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoTro.Utility
{
    public class StackChangedEventArgs<T>
    {
        public List<T> List = new List<T>();
        public T? Item;
        public bool IsPop = false;
    }
    public delegate void StackChangedEventHandler<T>(object? sender, StackChangedEventArgs<T> e);

    public class StackObserver<T> : IObserver<T>
    {
        public event StackChangedEventHandler<T>? OnChanged;

        public void OnCompleted()
        {
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>());
        }

        public void OnError(Exception error)
        {
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>());
        }

        public void OnNext(T value)
        {
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>());
        }
    }

    public class ObservableStack<T> : Stack<T>, IObservable<T>
    {
        /// <summary>
        /// A HashSet keeps the same observer from being registered twice, so a single Dispose fully
        /// removes it.
        /// </summary>
        private readonly HashSet<IObserver<T>> _observers = new();
        public event StackChangedEventHandler<T>? OnChanged;

        /// <summary>
        /// The event fires after base.Push, so List already holds the element. ToList walks a Stack
        /// from the top down, so the new item comes first in that list.
        /// </summary>
        public void Push(T element)
        {
            base.Push(element);
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>
            {
                List = this.ToList(),
                Item = element
            });
            foreach (var observer in _observers)
            {
                observer.OnNext(element);
            }
        }

        /// <summary>
        /// Because this is declared with new rather than override, a caller holding a plain
        /// Stack&lt;T&gt; reference runs the base Pop and raises nothing. On an empty stack,
        /// base.Pop throws before any observer or event is told.
        /// </summary>
        public new T Pop()
        {
            var returnValue = base.Pop();
            foreach (var observer in _observers)
            {
                observer.OnNext(returnValue);
            }
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>
            {
                List = this.ToList(),
                Item = returnValue,
                IsPop = true
            });
            return returnValue;
        }

        /// <summary>
        /// Observers get OnCompleted here, but the stack stays usable, and later pushes keep
        /// notifying them.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            foreach (var observer in _observers)
            {
                observer.OnCompleted();
            }
            OnChanged?.Invoke(this, new StackChangedEventArgs<T>
            {
                List = new List<T>(),
                IsPop = false
            });
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            _observers.Add(observer);
            return new Unsubscriber<T>(_observers, observer);
        }

        public class Unsubscriber<T> : IDisposable
        {
            private HashSet<IObserver<T>> _observers;
            private IObserver<T>? _observer;

            public Unsubscriber(HashSet<IObserver<T>> observers, IObserver<T>? observer)
            {
                this._observers = observers;
                this._observer = observer;
            }

            public void Dispose()
            {
                if (_observer != null)
                {
                    _observers.Remove(_observer);
                }
            }
        }
    }
}
