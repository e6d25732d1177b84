namespace xCapture.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// The application that a later launch signals with its command-line arguments.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Window messages, for NativeMethods.MessageHandler.
    /// </summary>
    public enum WM
    {
    }

    /// <summary>
    /// Keeps one instance of the application for each user. The first instance listens on a
    /// local named pipe; a later one sends it its command-line arguments and is told to end.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// True for the first instance, which then starts listening; false for a later one,
        /// once it has handed its arguments to the first.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string channelName = uniqueName + Environment.UserName;
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, channelName, out firstInstance);
            if (firstInstance)
            {
                new Thread(() => Listen(channelName)) { IsBackground = true }.Start();
            }
            else
            {
                SignalFirstInstance(channelName, NativeMethods.CommandLineToArgvW(Environment.CommandLine));
            }

            return firstInstance;
        }

        private static void Listen(string channelName)
        {
            while (true)
            {
                using (var server = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    var reader = new StreamReader(server);
                    var args = reader.ReadToEnd().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Invoker(() =>
                        ((TApplication)Application.Current).SignalExternalCommandLineArgs(args)));
                }
            }
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    var writer = new StreamWriter(client);
                    writer.Write(string.Join("\0", args));
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                // The first instance could not be reached (it is still starting or is closing);
                // this launch ends all the same.
            }
        }
    }
}
