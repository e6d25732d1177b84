/*
 * Shares a list of media files by the method named in a string: "copy" puts their paths on the
 * clipboard as a file-drop list, "email" opens a mail popup with them attached, and "print" prints
 * each file as an image on its own page. A null or empty list, an empty method name or an
 * unrecognized method does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using xCapture.Core.Models;
using System.Threading;
using System.Windows;

using Unity;
using System.Windows.Media.Animation;

using System.ComponentModel.Design;


using System.Drawing;
using System.Drawing.Printing;

namespace xCapture.Core.Services
{
    internal class SharingServiceAgent
    {
        /// <summary>
        /// Shared between the print loop and the PrintPage handler; each loop pass replaces it
        /// before printing.
        /// </summary>
        private Image imageToPrint = null;

        public void share(string shareMethod, IList<MediaItem> mediaToShare)
        {
            if (mediaToShare != null && mediaToShare.Count > 0 && !String.IsNullOrEmpty(shareMethod))
            {
                if (shareMethod == "copy")
                {
                    StringCollection files = new StringCollection();
                    foreach (MediaItem m in mediaToShare)
                        files.Add(m.FileName);
                    System.Windows.Clipboard.SetFileDropList(files);
                }

                if (shareMethod == "email")
                {
                    StringBuilder messageBuilder = new StringBuilder();
                    SendMail mapi = new SendMail();
                    foreach (MediaItem m in mediaToShare)
                        mapi.AddAttachment(m.FileName);

                    // SendMailPopup runs on its own STA thread, so share returns without waiting
                    // for the popup; the apartment state has to be set before Start.
                    Thread t = new Thread(() =>
                    {
                        mapi.SendMailPopup("", messageBuilder.ToString());
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();

                    // Runs right after the mail thread starts, without waiting for the popup.
                    Window win = Application.Current.MainWindow;
                    win.WindowState = WindowState.Minimized;
                }

                if (shareMethod == "print")
                {
                    foreach (MediaItem m in mediaToShare)
                    {
                        imageToPrint = Image.FromFile(m.FileName);
                        PrintDocument pd = new PrintDocument();
                        pd.PrintPage += (sender, args) =>
                        {
                            Rectangle printArea = args.MarginBounds;

                            // Rotates the loaded Image in place each time the handler runs.
                            imageToPrint.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            // Fits the image inside the margins while keeping its aspect ratio,
                            // anchored at the top-left margin corner. Example: a 4000x3000 rotated
                            // image in a 650x900 area has ratio 1.33 > 0.72, so the height becomes
                            // 3000/4000*650 = 487 and it draws at 650x487.
                            if ((double)imageToPrint.Width / imageToPrint.Height > (double)printArea.Width / printArea.Height) // image is wider
                            {
                                printArea.Height = (int)((double)imageToPrint.Height / imageToPrint.Width * printArea.Width);
                            }
                            else
                            {
                                printArea.Width = (int)((double)imageToPrint.Width / imageToPrint.Height * printArea.Height);
                            }
                            args.Graphics.DrawImage(imageToPrint, printArea);
                        };
                        pd.Print();
                        // Print has drawn the page by now, so the file is released at once.
                        imageToPrint.Dispose();
                    }
                }
            }
        }
    }
}
