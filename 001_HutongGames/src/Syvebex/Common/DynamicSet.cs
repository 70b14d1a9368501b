/*
 * Reusable enumerable that filters a source sequence without building new enumerators for each
 * foreach. The constructor calls the factory's GetEnumerator exactly cap times and wraps each
 * source in a filtering Server iterator, one per frame. GetEnumerator hands out a free frame, and
 * disposing that frame returns it to the pool. Rewinding works by writing a private state field on
 * both iterator objects through reflection, so the factory must yield iterator-method enumerators
 * that carry one of the two field names looked up. Subclasses choose which elements pass by
 * overriding Test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Syvebex.Common
{
    public class DynamicSet<T> : IEnumerable<T>
    {
        private readonly FieldInfo sourcePC;
        private readonly FieldInfo serverPC;
        private readonly IEnumerable<T> factory;
        private readonly Frame[] frames;

        private static readonly object defaultResetPoint = 0;
        private static readonly object preStartedResetPoint = 1;
        /// <summary>
        /// Value written into each source's state field at the start of every Server run: 1 when
        /// the constructor stepped each source once, otherwise 0.
        /// </summary>
        private readonly object resetPoint;

        public DynamicSet(IEnumerable<T> factory, bool prestep = false, int cap = 1)
        {
            this.factory = factory;

            frames = new Frame[cap];
            IEnumerator<T> src = null, svr = null;
            for (var i = 0;i < cap;i++)
            {
                src = factory.GetEnumerator();
                if(prestep)
                    src.MoveNext();
                // Server is an iterator, so its body, including the use of sourcePC, runs only at
                // the first MoveNext; sourcePC is assigned below before any caller can get that
                // far.
                frames[i] = new Frame(this, svr = Server(src));
            }
            
            resetPoint = prestep ? preStartedResetPoint : defaultResetPoint;
            // Taken from the last enumerators, whose types every frame shares; a type with neither field
            // leaves a null field and the first reset throws.
            sourcePC = src.GetType().GetField("$PC", BindingFlags.NonPublic | BindingFlags.Instance) ?? src.GetType().GetField("<>1__state", BindingFlags.NonPublic | BindingFlags.Instance);
            serverPC = svr.GetType().GetField("$PC", BindingFlags.NonPublic | BindingFlags.Instance) ?? svr.GetType().GetField("<>1__state", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            Frame frame = null;
            for (int i = 0, cap = frames.Length; i < cap; i++)
            {
                if(frames[i].free)
                {
                    frame = frames[i];
                    break;
                }
            }

            // If every frame is busy, frame stays null and this line throws, so at most cap
            // enumerations can be open at once. Writing state 0 makes the server's next MoveNext
            // start its body again.
            serverPC.SetValue(frame.server, defaultResetPoint);
            frame.free = false;
            // The frame itself is the enumerator; foreach disposes it, and that marks it free
            // again.
            return frame;
        }

        private IEnumerator<T> Server(IEnumerator<T> sourceRoutine)
        {
            // Rewinds the same source enumerator on each run instead of asking the factory for a
            // new one.
            sourcePC.SetValue(sourceRoutine, resetPoint);
            
            while (sourceRoutine.MoveNext())
            {
                // Test is virtual and called once per element, so subclasses see their current
                // filter state at every step.
                if(Test(sourceRoutine.Current))
                    yield return sourceRoutine.Current;
            }
        }

        /// <summary>
        /// The default accepts every element.
        /// </summary>
        public virtual bool Test(T element)
        {
            return true;
        }

        void Reset(Frame frame)
        {
            serverPC.SetValue(frame.server, defaultResetPoint);
            frame.free = true;
        }

        /// <summary>
        /// Pool entry holding the filtering iterator and a busy flag; callers receive it directly
        /// as their enumerator.
        /// </summary>
        private class Frame : System.IDisposable, IEnumerator<T>
        {
            private readonly DynamicSet<T> owner;
            public readonly IEnumerator<T> server;
            public bool free;

            public Frame(DynamicSet<T> owner, IEnumerator<T> server)
            {
                this.server = server;
                this.owner = owner;

                free = true;
            }

            public T Current {
                get { return server.Current; }
            }

            object IEnumerator.Current {
                get { return server.Current; }
            }

            public bool MoveNext()
            {
                return server.MoveNext();
            }

            public void Reset()
            {
                server.Reset();
            }

            protected virtual void Dispose(bool disposing)
            {
                // Only a busy frame goes back to the pool, so a second Dispose does nothing.
                if(!free && disposing)
                    owner.Reset(this);
            }

            void System.IDisposable.Dispose()
            {
                Dispose(true);
            }
        }
    }

    public class DynamicFilteredSet<T> : DynamicSet<T>
    {
        private readonly System.Func<T, bool> filter;

        public DynamicFilteredSet(IEnumerable<T> factory, System.Func<T, bool> filter, bool prestep = false, int cap = 1)
            : base(factory, prestep, cap)
        {
            this.filter = filter;
        }

        public override bool Test(T element)
        {
            return filter(element);
        }
    }

    public class DynamicFilteredSet<T, PT> : DynamicSet<T>
    {
        private readonly System.Func<T, PT, bool> filter;

        /// <summary>
        /// Read on every Test call, so changing it partway through an enumeration affects the
        /// elements still to come.
        /// </summary>
        public PT paramVal { get; private set;}

        public DynamicFilteredSet(IEnumerable<T> factory, System.Func<T, PT, bool> filter = null, bool prestep = false, int cap = 1)
            : base(factory, prestep, cap)
        {
            this.filter = filter;
        }

        public override bool Test(T element)
        {
            return filter(element, paramVal);
        }

        /// <summary>
        /// Sets the parameter on this same set and returns it without copying, so an expression
        /// like set | value can sit in a foreach header.
        /// </summary>
        public static DynamicFilteredSet<T, PT> operator| (DynamicFilteredSet<T, PT> set, PT paramVal)
        {
            set.paramVal = paramVal;
            return set;
        }
    }

    public static class DynamicSetExtensions
    {
        public static DynamicSet<T> ToSet<T>(this IEnumerable<T> factory, System.Func<T, bool> filter = null, bool prestep = false, int cap = 1)
        {
            // A null filter gives the unfiltered base type, which accepts all elements.
            return filter == null ? new DynamicSet<T>(factory, prestep, cap) : new DynamicFilteredSet<T>(factory, filter, prestep, cap);
        }

        public static DynamicFilteredSet<T, PT> ToSet<T, PT>(this IEnumerable<T> factory, System.Func<T, PT, bool> filter, bool prestep = false, int cap = 1)
        {
            return new DynamicFilteredSet<T, PT>(factory, filter, prestep, cap);
        }
    }
}
