// Stand-in for the UndoRedoFramework library, which NuGet does not serve here: a working
// replacement with only the members that xCapture calls (see README.md).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace UndoRedoFramework.Core
{
    /// <summary>Undo and redo stacks of property values; each entry is the value that an undo or redo restores.</summary>
    public class UndoRedoContext : INotifyPropertyChanged
    {
        private readonly Stack<KeyValuePair<IUndoableProperty, object>> undoStack = new Stack<KeyValuePair<IUndoableProperty, object>>();
        private readonly Stack<KeyValuePair<IUndoableProperty, object>> redoStack = new Stack<KeyValuePair<IUndoableProperty, object>>();
        private readonly List<StackCommand> commands = new List<StackCommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand GetUndoCommand()
        {
            return NewCommand(undoStack, redoStack);
        }

        public ICommand GetRedoCommand()
        {
            return NewCommand(redoStack, undoStack);
        }

        public int UndoStackCount()
        {
            return undoStack.Count;
        }

        public object PeekUndoStack()
        {
            return undoStack.Count > 0 ? undoStack.Peek().Value : null;
        }

        public object PeekRedoStack()
        {
            return redoStack.Count > 0 ? redoStack.Peek().Value : null;
        }

        public void ClearStacks()
        {
            undoStack.Clear();
            redoStack.Clear();
            StacksChanged();
        }

        /// <summary>Records the value a property had before a change; a new change ends what redo could restore.</summary>
        internal void Record(IUndoableProperty property, object oldValue)
        {
            undoStack.Push(new KeyValuePair<IUndoableProperty, object>(property, oldValue));
            redoStack.Clear();
            StacksChanged();
        }

        internal bool IsLastRecorded(IUndoableProperty property)
        {
            return undoStack.Count > 0 && undoStack.Peek().Key == property;
        }

        private ICommand NewCommand(Stack<KeyValuePair<IUndoableProperty, object>> from, Stack<KeyValuePair<IUndoableProperty, object>> to)
        {
            var command = new StackCommand(from, () => Restore(from, to));
            commands.Add(command);
            return command;
        }

        private void Restore(Stack<KeyValuePair<IUndoableProperty, object>> from, Stack<KeyValuePair<IUndoableProperty, object>> to)
        {
            var entry = from.Pop();
            to.Push(new KeyValuePair<IUndoableProperty, object>(entry.Key, entry.Key.Value));
            entry.Key.Value = entry.Value;
            StacksChanged();
            // Raised for the property's owner, as bindings find their listeners by the sender.
            PropertyChanged?.Invoke(entry.Key.Owner, new PropertyChangedEventArgs(entry.Key.Name));
        }

        private void StacksChanged()
        {
            foreach (var command in commands)
                command.RaiseCanExecuteChanged();
        }

        private class StackCommand : ICommand
        {
            private readonly Stack<KeyValuePair<IUndoableProperty, object>> stack;
            private readonly Action execute;

            public StackCommand(Stack<KeyValuePair<IUndoableProperty, object>> stack, Action execute)
            {
                this.stack = stack;
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return stack.Count > 0;
            }

            public void Execute(object parameter)
            {
                if (CanExecute(parameter))
                    execute();
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    internal interface IUndoableProperty
    {
        object Owner { get; }

        string Name { get; }

        object Value { get; set; }
    }

    /// <summary>A property value whose changes the context can undo and redo.</summary>
    public class UndoableProperty<T> : IUndoableProperty
    {
        private readonly UndoRedoContext context;
        private T value;
        private DateTime lastChange = DateTime.MinValue;

        public UndoableProperty(object owner, string name, UndoRedoContext context, T initialValue)
        {
            Owner = owner;
            Name = name;
            this.context = context;
            value = initialValue;
        }

        public object Owner { get; private set; }

        public string Name { get; private set; }

        /// <summary>Changes closer together than this many milliseconds make one undo step.</summary>
        public int BatchingTimeout { get; set; }

        object IUndoableProperty.Value
        {
            get { return value; }
            set { this.value = (T)value; }
        }

        public T GetValue()
        {
            return value;
        }

        public void SetValue(T newValue)
        {
            var now = DateTime.Now;
            if (!(context.IsLastRecorded(this) && (now - lastChange).TotalMilliseconds < BatchingTimeout))
                context.Record(this, value);
            lastChange = now;
            value = newValue;
        }
    }
}
