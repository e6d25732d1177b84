namespace xCapture.Core.ViewModels
{
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using System.Windows.Media.Effects;
    using xCapture.Core.Services;
    using xCapture.Core.Models;

    using SimpleMvvmToolkit;

    /// <summary>
    ///     Base class for all use cases editing model objects
    /// </summary>
    public class UndoableViewModel : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        ///     Notifies the view that a property value of the model has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The event keeps no handlers of its own. Subscribers are attached to the shared
            // UndoRedoContextService instance, so every instance shares one notification source.
            add
            {
                UndoRedoContextService.Instance.PropertyChanged += value;
            }
            // Removal must target the same shared instance as add, or handlers stay attached.
            remove
            {
                UndoRedoContextService.Instance.PropertyChanged -= value;
            }
        }

        #endregion
    }
}
