using System;
using UIKit;
using Foundation;
using MvvmCross.Platforms.Ios.Views;

namespace Ixvabex.Mobile.iOS
{
    [Register("BaseNavController")]
    public partial class BaseNavController : MvxNavigationController
    {
        /// <summary>
        /// Used when the controller is created from a storyboard or native code; the runtime passes
        /// the handle of the existing native object.
        /// </summary>
        public BaseNavController(IntPtr handle) : base(handle)
        {
        }
        // This constructor is called when a new UINavigationController object 
        // is created programmitically as in our case
        public BaseNavController(UIViewController rootViewController) : base(rootViewController)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // An opaque bar means content is laid out below the navigation bar instead of
            // scrolling underneath it.
            NavigationBar.Translucent = false;
        }

        /// <summary>
        /// The status bar style comes from the screen on top of the stack, so each pushed screen
        /// can choose its own; with no visible screen it falls back to light content.
        /// </summary>
        public override UIStatusBarStyle PreferredStatusBarStyle()
        {
            return (GetVisibleViewController()?.PreferredStatusBarStyle()) ?? UIStatusBarStyle.LightContent;
        }

        /// <summary>
        /// Presentation orientation is delegated the same way, falling back to portrait when
        /// nothing is visible.
        /// </summary>
        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return (GetVisibleViewController()?.PreferredInterfaceOrientationForPresentation()) ?? UIInterfaceOrientation.Portrait;
        }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            // The visible screen decides the supported orientations; if there is none, the result
            // falls back to portrait.
            var controller = GetVisibleViewController();
            var supportedOrientations = controller?.GetSupportedInterfaceOrientations();

            // An alert on top of the stack is allowed to rotate freely, whatever the screen
            // underneath supports.
            if (VisibleViewController is UIAlertController)
                return UIInterfaceOrientationMask.All;

            Console.WriteLine(controller + supportedOrientations.ToString());

            return supportedOrientations ?? UIInterfaceOrientationMask.Portrait;
        }

        /// <summary>
        /// Single point for choosing which child screen the status bar and orientation questions
        /// are forwarded to.
        /// </summary>
        private UIViewController GetVisibleViewController()
        {
            return VisibleViewController;
        }
    }

    /// <summary>
    /// The sole purpose of this class is to prevent the Linker from
    /// stripping away the constructors that code the Xcode designer
    /// may need. Without this Linker pass, when the designer loads our
    /// views in designable.cs it may fail with an error resembling this:
    /// "Failed to create an instance of MyNamespace.MyView.
    /// The most likely cause is a missing constructor in your class or
    /// an exception thrown from a constructor for this class."
    /// Notice x is not used anywhere in the code. The linker does not know
    /// about the code Xcode designer uses so without this the constructor
    /// would be stripped away because the code would have no other
    /// references to this constructor.
    /// Okay, so why don't we just mark our views to be preserved with the Preserve attribute?
    /// At time of writing the linker is configured to not run on the simulator builds
    /// since it makes compile times lengthier. This means that the constructors don't get
    /// stripped away in simulator builds, only in device builds.
    /// Said a different way: Device builds will have this problem, simulator builds you won't see it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        /// <summary>
        /// Each Include method touches the members that bindings reach only by reflection, so the
        /// linker sees a reference and keeps them. None of these methods is meant to be called.
        /// </summary>
        public void Include(MvvmCross.Binding.BindingContext.MvxTaskBasedBindingContext c)
        {
            c.Dispose();
            new MvvmCross.Binding.BindingContext.MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(UIButton uiButton)
        {
            uiButton.TouchUpInside += (s, e) =>
            {
                uiButton.SetTitle(uiButton.Title(UIControlState.Normal), UIControlState.Normal);
            };
        }

        public void Include(UIBarButtonItem barButton)
        {
            barButton.Clicked += (s, e) =>
            {
                // Reading and writing Title keeps the bar button title property, which is bound by
                // name.
                barButton.Title = barButton.Title ?? "";
            };
        }

        public void Include(UITextField textField)
        {
            textField.Text = textField.Text ?? "";
            // Subscribing to these events keeps the event members that text bindings listen to.
            textField.EditingChanged += (sender, args) => { textField.Text = ""; };
            textField.EditingDidEnd += (sender, args) => { textField.Text = ""; };
        }

        public void Include(UITextView textView)
        {
            textView.Text = textView.Text ?? "";
            textView.TextStorage.DidProcessEditing += (sender, e) => { textView.Text = ""; };
            textView.Changed += (sender, args) => { textView.Text = ""; };
        }

        public void Include(UISearchBar searchBar)
        {
            searchBar.Text = searchBar.Text ?? "";
            searchBar.TextChanged += (sender, args) => { searchBar.Text = ""; };
        }

        public void Include(UILabel label)
        {
            label.Text = label.Text ?? "";
            // Touches both Text and AttributedText, so both bindable label properties are kept.
            label.AttributedText = new NSAttributedString(label.AttributedText.ToString() ?? "");
        }

        public void Include(UIImageView imageView)
        {
            imageView.Image = new UIImage(imageView.Image.CGImage);
        }

        public void Include(UIDatePicker date)
        {
            date.Date = date.Date.AddSeconds(1);
            date.ValueChanged += (sender, args) => { date.Date = NSDate.DistantFuture; };
        }

        public void Include(UINavigationItem item)
        {
            item.Title = "";
        }

        public void Include(UISlider slider)
        {
            slider.Value = slider.Value + 1;
            slider.ValueChanged += (sender, args) => { slider.Value = 1; };
        }

        public void Include(UIProgressView progress)
        {
            progress.Progress = progress.Progress + 1;
        }

        public void Include(UISwitch sw)
        {
            sw.On = !sw.On;
            sw.ValueChanged += (sender, args) => { sw.On = false; };
        }

        public void Include(MvxViewController vc)
        {
            vc.Title = vc.Title ?? "";
        }

        public void Include(UIStepper s)
        {
            s.Value = s.Value + 1;
            s.ValueChanged += (sender, args) => { s.Value = 0; };
        }

        public void Include(UIPageControl s)
        {
            s.Pages = s.Pages + 1;
            s.ValueChanged += (sender, args) => { s.Pages = 0; };
        }

        public void Include(System.Collections.Specialized.INotifyCollectionChanged changed)
        {
            // Reading every event-args member keeps the properties that collection bindings read.
            changed.CollectionChanged +=
                (s, e) => { var _ = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}"; };
        }

        public void Include(System.Windows.Input.ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                // Keeps CanExecute, Execute and CanExecuteChanged, which command bindings use
                // through the interface.
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        public void Include(MvvmCross.IoC.MvxPropertyInjector injector)
        {
            // Constructing the injector keeps its default constructor for creation through the IoC
            // container.
            injector = new MvvmCross.IoC.MvxPropertyInjector();
        }

        public void Include(System.ComponentModel.INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => { var _ = e.PropertyName; };
        }

        public void Include(System.ConsoleColor color)
        {
            Console.Write("");
            Console.WriteLine("");
            color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;
        }
    }
}
