/*
 * Backs the help screen: it sends the "Back" navigation message and exposes a size scaling factor
 * chosen from the current screen orientation.
 */
#region using

using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using xCapture.Core.Models;
using SimpleMvvmToolkit;

#endregion using

namespace xCapture.Core.ViewModels
{
    public class HelpViewModel : ViewModelDetailBase<HelpViewModel, Models.Help>
    {


        public HelpViewModel()
        {

        }

        public void NavigateBack()
        {
            SendMessage("Navigation", new NotificationEventArgs("Back"));
        }

        private double sizeScalingFactor;
        public double SizeScalingFactor
        {
            get
            {
                // Recomputed on every read, giving .75 in portrait and .925 otherwise. A value
                // stored by the setter therefore lasts only until the next get.
                if (Utilities.CurrentScreenOrientation == ScreenOrientation.Portrait)
                {
                    sizeScalingFactor = .75;
                }
                else
                {
                    sizeScalingFactor = .925;
                }
                return sizeScalingFactor;
            }
            set
            {
                sizeScalingFactor = value;
                this.NotifyPropertyChanged(m => m.SizeScalingFactor);
            }
        }
    }
}
