/*
 * User control for a text note. The constructor fills txtText, sets Name for later lookup and
 * makes the background transparent, and Stroke links the note to its TextStroke.
 */
using System;
using System.Windows.Controls;
using xCapture.Wpf.Strokes;

namespace xCapture.Wpf.Controls
{
    public partial class AnnotateControl : UserControl
    {
        public AnnotateControl(String text, String name)
            : base()
        {
            InitializeComponent();
            txtText.Text = text;
            Name = name;
            Background = System.Windows.Media.Brushes.Transparent;
        }

        public TextStroke Stroke { get; set; }
    }
}
