// Stand-in for the SimpleMvvmToolkit library, which NuGet does not serve here: a working
// replacement with only the members that xCapture calls (see README.md).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace SimpleMvvmToolkit
{
    /// <summary>Raises PropertyChanged with the name of the member that a lambda reads.</summary>
    public abstract class NotifyPropertyChangedBase<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<TResult>(Expression<Func<T, TResult>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)body).Member.Name));
        }
    }

    public abstract class ModelBase<TModel> : NotifyPropertyChangedBase<TModel>
    {
    }

    public abstract class ViewModelBase<TViewModel> : NotifyPropertyChangedBase<TViewModel>
    {
        protected void RegisterToReceiveMessages(string token, EventHandler<NotificationEventArgs> handler)
        {
            MessageBus.Default.Register(token, handler);
        }

        protected void SendMessage(string token, NotificationEventArgs e)
        {
            MessageBus.Default.Notify(token, this, e);
        }

        protected void Notify<TArgs>(EventHandler<TArgs> handler, TArgs e) where TArgs : EventArgs
        {
            handler?.Invoke(this, e);
        }
    }

    public abstract class ViewModelDetailBase<TViewModel, TModel> : ViewModelBase<TViewModel>
    {
        private TModel model;

        public TModel Model
        {
            get { return model; }
            set
            {
                model = value;
                NotifyPropertyChanged(m => Model);
            }
        }
    }

    /// <summary>
    /// Delivers a message to every handler registered for its token. A handler's target is held
    /// weakly, so a view model that is no longer used stops receiving messages once collected.
    /// </summary>
    public class MessageBus
    {
        public static readonly MessageBus Default = new MessageBus();

        private readonly List<Registration> registrations = new List<Registration>();

        public void Register(string token, EventHandler<NotificationEventArgs> handler)
        {
            lock (registrations)
                registrations.Add(new Registration(token, handler));
        }

        /// <summary>A handler registered on a thread with a SynchronizationContext runs through it.</summary>
        public void Notify(string token, object sender, NotificationEventArgs e)
        {
            var receivers = new List<Tuple<EventHandler<NotificationEventArgs>, SynchronizationContext>>();
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.IsAlive);
                foreach (var registration in registrations.FindAll(r => r.Token == token))
                {
                    var handler = registration.CreateHandler();
                    if (handler != null)
                        receivers.Add(Tuple.Create(handler, registration.Context));
                }
            }
            foreach (var receiver in receivers)
            {
                if (receiver.Item2 == null || receiver.Item2 == SynchronizationContext.Current)
                    receiver.Item1(sender, e);
                else
                    receiver.Item2.Send(state => receiver.Item1(sender, e), null);
            }
        }

        private class Registration
        {
            private readonly WeakReference target;
            private readonly MethodInfo method;

            public Registration(string token, EventHandler<NotificationEventArgs> handler)
            {
                Token = token;
                Context = SynchronizationContext.Current;
                target = handler.Target == null ? null : new WeakReference(handler.Target);
                method = handler.Method;
            }

            public string Token { get; private set; }

            public SynchronizationContext Context { get; private set; }

            public bool IsAlive
            {
                get { return target == null || target.IsAlive; }
            }

            public EventHandler<NotificationEventArgs> CreateHandler()
            {
                object instance = target == null ? null : target.Target;
                if (target != null && instance == null)
                    return null;
                return (EventHandler<NotificationEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<NotificationEventArgs>), instance, method);
            }
        }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string message = null)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class NotificationEventArgs<TOutgoing> : NotificationEventArgs
    {
        public NotificationEventArgs(string message, TOutgoing data) : base(message)
        {
            Data = data;
        }

        public TOutgoing Data { get; private set; }
    }

    public class NotificationEventArgs<TOutgoing, TIncoming> : NotificationEventArgs<TOutgoing>
    {
        public NotificationEventArgs(string message, TOutgoing data, Action<TIncoming> completed) : base(message, data)
        {
            Completed = completed;
        }

        public Action<TIncoming> Completed { get; private set; }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
