/*
 * Code-behind for the crop screen. On load it places a CroppingAdorner over imageMain, and its
 * buttons call Save, Cancel, NavigateToCapture or Exit on the CropViewModel in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using xCapture.Core.Adorners;
using xCapture.Core.ViewModels;

namespace xCapture.Wpf.Views
{
    /// <summary>
    /// Interaction logic for CropView.xaml
    /// </summary>
    public partial class CropView : UserControl
    {
        public CropView()
        {
            this.InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Documents.AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(imageMain);
            // Runs on Loaded, once the image has a rendered size. The first crop area starts at
            // 50,50 and is half that size, so an 800 by 600 image gets a 400 by 300 area.
            layer.Add(new CroppingAdorner(imageMain, new Rect(50, 50, imageMain.ActualWidth / 2, imageMain.ActualHeight / 2)));
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ((CropViewModel)this.DataContext).Save();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ((CropViewModel)this.DataContext).Cancel();
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            ((CropViewModel)this.DataContext).NavigateToCapture();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((CropViewModel)this.DataContext).Exit();
        }
    }
}
