/*
 * Runs the WPF app as a single instance. A named mutex decides whether this process continues; a
 * second instance brings the first one forward and shuts down. The first instance reads its
 * command-line options into static QuaveRixApp settings. It then builds and initializes the
 * bootstrapper, registers it in the IoC container, and awaits the start service resolved from that
 * container. The start service is fetched only after the bootstrapper has been initialized.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QuaveRix.Services;
using McMaster.Extensions.CommandLineUtils;
using MugenMvvmToolkit;
using NativeCalls = QuaveRix.Services.NativeCalls;

namespace QuaveRix
{
    public partial class App : Application
    {
        /// <summary>
        /// The mutex is created with initial ownership requested. CheckForRunningInstance makes the
        /// real ownership test, and nothing in this class releases the mutex.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "D59F7F6E-A392-4BED-AD24-9454A10D3125");

        public App()
        {
            // One class-level handler makes every Button click in the app run OnButtonClicked.
            EventManager.RegisterClassHandler(typeof(Button), ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClicked));
        }

        void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            // Only default buttons take focus on click; other buttons leave focus where it was.
            if (sender is Button b && b.IsDefault)
                b.Focus();
        }
        
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Shutdown only queues the exit, so a second instance stops here.
            if (!CheckForRunningInstance())
                return;

            base.OnStartup(e);

            ProcessCommandLine(e.Args);
            
            QuaveRixBootstrapper bootstrapper = new QuaveRixBootstrapper(this);
            bootstrapper.Initialize();
            ToolkitServiceProvider.IocContainer.BindToConstant(bootstrapper);

            IApplicationStartService appStartService = ToolkitServiceProvider.Get<IApplicationStartService>();
            await appStartService.Start();
        }

        bool CheckForRunningInstance()
        {
            // A zero timeout makes this a non-blocking check: false means another process owns the
            // mutex.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                Process current = Process.GetCurrentProcess();
                // Activates the first other process with the same name. If none is found, nothing
                // is activated, but this instance still shuts down.
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    if (process.Id != current.Id)
                    {
                        NativeCalls.ActivateWindow(process.MainWindowHandle);
                        break;
                    }
                }
                
                Shutdown();
                return false;
            }

            return true;
        }

        void ProcessCommandLine(string[] args)
        {
            // Unknown arguments do not raise errors; parsing stops at the first one.
            CommandLineApplication commandOptions = new CommandLineApplication
            {
                UnrecognizedArgumentHandling = UnrecognizedArgumentHandling.StopParsingAndCollect
            };
        
            CommandOption removeFileOption = commandOptions.Option("-rtf", "File to remove", CommandOptionType.SingleValue);
            CommandOption clientArgsOption = commandOptions.Option("-game_args", "Game client args", CommandOptionType.SingleValue);
            CommandOption autoStartOption = commandOptions.Option("-autostart", "Auto start game", CommandOptionType.NoValue);
            
            commandOptions.OnExecute(() =>
            {
                string fileToRemove = removeFileOption.Value();
                if (fileToRemove != null)
                {
                    // A failed deletion is only written to the console and does not stop startup.
                    try
                    {
                        System.IO.File.Delete(fileToRemove);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                
                // Autostart is true only when -autostart is present. ClientArgs stays null when
                // -game_args is absent.
                QuaveRixApp.Autostart = autoStartOption.HasValue();
                QuaveRixApp.ClientArgs = clientArgsOption.Value();
            });

            commandOptions.Execute(args);
        }
    }
}
