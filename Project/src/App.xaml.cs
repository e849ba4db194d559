/*
 * Sets up the app's root frame, language and flow direction at construction, and saves App.Data on
 * deactivation, closing, unhandled exceptions and explicit exit. The frame becomes the root visual
 * only after its first completed navigation, and that handler then unhooks itself. A Reset
 * navigation arms a one-shot handler that empties the back stack on the next New or Refresh
 * navigation. The static Closing flag, once set, makes the next activation end the app through
 * ExitApplication.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Project
{
    public partial class App : Application
    {
        /// <summary>
        /// Guards InitializePhoneApplication so a second call neither creates another frame nor
        /// subscribes the navigation handlers twice.
        /// </summary>
        private bool phoneApplicationInitialized;

        public static PhoneApplicationFrame RootFrame { get; private set; }
        public static Data Data { get; set; }
        public static bool Closing { get; set; }

        public App()
        {
			Closing = false;

            // IMPORTANT! Until we have the data we can't call methods that 
            // use the font or language because a call to App.Data will be 
            // placed on the call stack... causing an exception. For now it 
            // is enough to call the unhandled exception before everything else.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            // InitializeLanguage writes to RootFrame, so it has to run after
            // InitializePhoneApplication has created the frame; swapping the two calls would
            // dereference a null RootFrame.
            InitializeLanguage();

            if (Debugger.IsAttached)
            {
                // With a debugger attached, idle detection is turned off so the phone does not
                // lock the screen during a session.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;                        
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e){}

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // When Closing has been set, returning to the app ends it instead of resuming it.
            if (Closing)
            {
                ExitApplication();
            }
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Data.Save(); 
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            Data.Save();
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Data.Save();

            if (Debugger.IsAttached)
            {
                Debugger.Break();                    
            }
        }

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            RootFrame.Navigated += CheckForResetNavigation;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame becomes the visible root only after it has completed a navigation;
            // removing the handler afterwards means later navigations skip this step.
            if (RootVisual != RootFrame)
            {
                RootVisual = RootFrame;
            }
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // A Reset navigation only arms ClearBackStackAfterReset; the actual clearing happens
            // on the navigation that follows.
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unsubscribing first makes the handler run once per reset, whichever branch follows.
            RootFrame.Navigated -= ClearBackStackAfterReset;

            // Ability to have a fresh start when the user navigates back or when you call 
            // NavigationService.RemoveBackEntry starting with WP7.1
            if (e.NavigationMode != NavigationMode.New && e.NavigationMode != NavigationMode.Refresh)
                return;
            while (RootFrame.RemoveBackEntry() != null);
        }

        private void InitializeLanguage()
        {
            try
            {          
                RootFrame.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Project.Resources.AppResources.ResourceLanguage);
                // Only the German resource language calls into Mathematics.Resources; other
                // languages make no call there.
                if(Project.Resources.AppResources.ResourceLanguage == "de")
                {
                    Mathematics.Resources.SetDe();
                }
                // Enum.Parse throws if ResourceFlowDirection is not a FlowDirection member name;
                // the catch breaks into an attached debugger and rethrows, so a bad resource stops
                // the App constructor.
                FlowDirection flow = (FlowDirection) Enum.Parse(typeof(FlowDirection), Project.Resources.AppResources.ResourceFlowDirection);
                RootFrame.FlowDirection = flow;
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                throw;
            }
        }

        public static void ExitApplication()
        {
            // The save runs before Terminate, while the app is still alive to write its data.
            Data.Save();
            Application.Current.Terminate();
        }
    }
} 
