using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("NumberCountingTest")]
    [MvxChildPresentation]
    [Register("NumberCountingTestViewController")]
    public class NumberCountingTestViewController : TestViewController<NumberCountingTestViewModel>
    {
        List<UIButton> ButtonsList { get; set; }

        int ButtonCount { get; set; }

        public NumberCountingTestViewController(IntPtr handle) : base(handle) { }

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Landscape;
        }

        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.LandscapeLeft;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            ButtonCount = 15;
            switch (ViewModel.NumberCountingType)
            {
                case NumberCountingType.Length15:
                    ButtonsList = new List<UIButton>
                    {
                        NC15Square1Button,
                        NC15Square2Button,
                        NC15Square3Button,
                        NC15Square4Button,
                        NC15Square5Button,
                        NC15Square6Button,
                        NC15Square7Button,
                        NC15Square8Button,
                        NC15Square9Button,
                        NC15Square10Button,
                        NC15Square11Button,
                        NC15Square12Button,
                        NC15Square13Button,
                        NC15Square14Button,
                        NC15Square15Button,
                    };
                    ButtonCount = 15;
                    break;
                case NumberCountingType.Length20:
                    ButtonsList = new List<UIButton>
                    {
                        NC20Square1Button,
                        NC20Square2Button,
                        NC20Square3Button,
                        NC20Square4Button,
                        NC20Square5Button,
                        NC20Square6Button,
                        NC20Square7Button,
                        NC20Square8Button,
                        NC20Square9Button,
                        NC20Square10Button,
                        NC20Square11Button,
                        NC20Square12Button,
                        NC20Square13Button,
                        NC20Square14Button,
                        NC20Square15Button,
                        NC20Square16Button,
                        NC20Square17Button,
                        NC20Square18Button,
                        NC20Square19Button,
                        NC20Square20Button,
                    };
                    ButtonCount = 20;
                    break;
                case NumberCountingType.Length24:
                    ButtonsList = new List<UIButton>
                    {
                        NC24Square1Button,
                        NC24Square2Button,
                        NC24Square3Button,
                        NC24Square4Button,
                        NC24Square5Button,
                        NC24Square6Button,
                        NC24Square7Button,
                        NC24Square8Button,
                        NC24Square9Button,
                        NC24Square10Button,
                        NC24Square11Button,
                        NC24Square12Button,
                        NC24Square13Button,
                        NC24Square14Button,
                        NC24Square15Button,
                        NC24Square16Button,
                        NC24Square17Button,
                        NC24Square18Button,
                        NC24Square19Button,
                        NC24Square20Button,
                        NC24Square21Button,
                        NC24Square22Button,
                        NC24Square23Button,
                        NC24Square24Button,
                    };
                    ButtonCount = 24;
                    break;
            }
            NC15NumberCountingView.Hidden = true;
            NC20NumberCountingView.Hidden = true;
            NC24NumberCountingView.Hidden = true;

            var set = this.CreateBindingSet<NumberCountingTestViewController, NumberCountingTestViewModel>();         

            for (int i = 0; i < ButtonCount; i++)
            {
                var displayText = ViewModel.Sequence[i];
                var buttonNumber = i + 1;
                var iden = ButtonsList[i];
                iden.SetTitle(displayText.ToString(), UIControlState.Normal);
                iden.TouchDown += async (sender, e) =>
                {
                    if (await ViewModel.SquareClicked(buttonNumber, displayText))
                    {
                        iden.SetBackgroundImage(UIImage.FromBundle(ViewModel.CorrectSquareImageName), UIControlState.Normal);
                        iden.SetTitleColor(UIColor.Clear.FromHexString(ColorSettings.Instance.LightBlueGreenColor, 1.0f), UIControlState.Normal);
                        iden.Enabled = false;
                    }
                    else
                    {
                        iden.SetBackgroundImage(UIImage.FromBundle(ViewModel.IncorrectSquareImageName), UIControlState.Normal);
                        iden.SetTitleColor(UIColor.Red, UIControlState.Normal);
                        await System.Threading.Tasks.Task.Delay(500);
                        iden.SetBackgroundImage(UIImage.FromBundle(ViewModel.BaseSquareImageName), UIControlState.Normal);
                        iden.SetTitleColor(UIColor.Black, UIControlState.Normal);
                    }
                };
            }
            set.Apply();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        public void SetMaxLength(UITextField field, int length)
        {
            field.ShouldChangeCharacters = (textField, range, replacementString) => textField.Text.Length + replacementString.Length - range.Length <= length;
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(NumberCountingTestViewModel.IsShowingInstructions):

                    if (ViewModel.TestState == TestViewModel.TestStateEnum.CountingDown)
                    {
                        switch (ViewModel.NumberCountingType)
                        {
                            case NumberCountingType.Length15:
                                NC15NumberCountingView.Hidden = false;
                                NC20NumberCountingView.Hidden = true;
                                NC24NumberCountingView.Hidden = true;
                                break;
                            case NumberCountingType.Length20:
                                NC15NumberCountingView.Hidden = true;
                                NC20NumberCountingView.Hidden = false;
                                NC24NumberCountingView.Hidden = true;
                                break;
                            case NumberCountingType.Length24:
                                NC15NumberCountingView.Hidden = true;
                                NC20NumberCountingView.Hidden = true;
                                NC24NumberCountingView.Hidden = false;
                                break;
                        }
                    }
                    else
                    {
                        NC15NumberCountingView.Hidden = true;
                        NC20NumberCountingView.Hidden = true;
                        NC24NumberCountingView.Hidden = true;

                        SetAllButtonsToDefault();
                    }
                    break;

                case nameof(NumberCountingTestViewModel.IsCountingDown):


                    if (ViewModel.TestState == TestViewModel.TestStateEnum.CountingDown)
                    {
                        switch (ViewModel.NumberCountingType)
                        {
                            case NumberCountingType.Length15:
                                NC15NumberCountingView.Hidden = false;
                                NC20NumberCountingView.Hidden = true;
                                NC24NumberCountingView.Hidden = true;
                                break;
                            case NumberCountingType.Length20:
                                NC15NumberCountingView.Hidden = true;
                                NC20NumberCountingView.Hidden = false;
                                NC24NumberCountingView.Hidden = true;
                                break;
                            case NumberCountingType.Length24:
                                NC15NumberCountingView.Hidden = true;
                                NC20NumberCountingView.Hidden = true;
                                NC24NumberCountingView.Hidden = false;
                                break;
                        }
                    }
                    else
                    {
                        NC15NumberCountingView.Hidden = true;
                        NC20NumberCountingView.Hidden = true;
                        NC24NumberCountingView.Hidden = true;

                        SetAllButtonsToDefault();
                    }
                    break;

                default:
                    break;
            }
        }

        void SetAllButtonsToDefault()
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                var iden = ButtonsList[i];
                iden.SetBackgroundImage(UIImage.FromBundle(ViewModel.BaseSquareImageName), UIControlState.Normal);
                iden.SetTitleColor(UIColor.Black, UIControlState.Normal);
                iden.Enabled = true;
            }
        }

        [Outlet]
        UIImageView ActionImageView { get; set; }

        [Outlet]
        UIView ActiveView { get; set; }

        [Outlet]
        UIView InactiveView { get; set; }

        [Outlet]
        UIView WorkingMemoryView { get; set; }

        [Outlet]
        UIImageView DelayedRecallLabel { get; set; }

        [Outlet]
        UITextField DelayedRecallText1 { get; set; }

        [Outlet]
        UITextField DelayedRecallText2 { get; set; }

        [Outlet]
        UITextField DelayedRecallText3 { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIView NC15NumberCountingView { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIView NC20NumberCountingView { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIView NC24NumberCountingView { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square1Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square2Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square3Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square4Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square5Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square6Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square7Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square8Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square9Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square10Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square11Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square12Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square13Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square14Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC15Square15Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square1Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square2Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square3Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square4Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square5Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square6Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square7Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square8Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square9Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square10Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square11Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square12Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square13Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square14Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square15Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square16Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square17Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square18Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square19Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC20Square20Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square1Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square2Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square3Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square4Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square5Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square6Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square7Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square8Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square9Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square10Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square11Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square12Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square13Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square14Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square15Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square16Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square17Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square18Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square19Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square20Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square21Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square22Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square23Button { get; set; }

        [Outlet]
        [GeneratedCode("iOS Designer", "1.0")]
        UIButton NC24Square24Button { get; set; }

        protected override void ReleaseDesignerOutlets()
        {
            if (NC15NumberCountingView != null)
            {
                NC15NumberCountingView.Dispose();
                NC15NumberCountingView = null;
            }

            if (NC15Square1Button != null)
            {
                NC15Square1Button.Dispose();
                NC15Square1Button = null;
            }

            if (NC15Square2Button != null)
            {
                NC15Square2Button.Dispose();
                NC15Square2Button = null;
            }

            if (NC15Square3Button != null)
            {
                NC15Square3Button.Dispose();
                NC15Square3Button = null;
            }

            if (NC15Square4Button != null)
            {
                NC15Square4Button.Dispose();
                NC15Square4Button = null;
            }

            if (NC15Square5Button != null)
            {
                NC15Square5Button.Dispose();
                NC15Square5Button = null;
            }

            if (NC15Square6Button != null)
            {
                NC15Square6Button.Dispose();
                NC15Square6Button = null;
            }

            if (NC15Square7Button != null)
            {
                NC15Square7Button.Dispose();
                NC15Square7Button = null;
            }

            if (NC15Square8Button != null)
            {
                NC15Square8Button.Dispose();
                NC15Square8Button = null;
            }

            if (NC15Square9Button != null)
            {
                NC15Square9Button.Dispose();
                NC15Square9Button = null;
            }

            if (NC15Square10Button != null)
            {
                NC15Square10Button.Dispose();
                NC15Square10Button = null;
            }

            if (NC15Square11Button != null)
            {
                NC15Square11Button.Dispose();
                NC15Square11Button = null;
            }

            if (NC15Square12Button != null)
            {
                NC15Square12Button.Dispose();
                NC15Square12Button = null;
            }

            if (NC15Square13Button != null)
            {
                NC15Square13Button.Dispose();
                NC15Square13Button = null;
            }

            if (NC15Square14Button != null)
            {
                NC15Square14Button.Dispose();
                NC15Square14Button = null;
            }

            if (NC15Square15Button != null)
            {
                NC15Square15Button.Dispose();
                NC15Square15Button = null;
            }

            if (NC20NumberCountingView != null)
            {
                NC20NumberCountingView.Dispose();
                NC20NumberCountingView = null;
            }

            if (NC20Square1Button != null)
            {
                NC20Square1Button.Dispose();
                NC20Square1Button = null;
            }

            if (NC20Square2Button != null)
            {
                NC20Square2Button.Dispose();
                NC20Square2Button = null;
            }

            if (NC20Square3Button != null)
            {
                NC20Square3Button.Dispose();
                NC20Square3Button = null;
            }

            if (NC20Square4Button != null)
            {
                NC20Square4Button.Dispose();
                NC20Square4Button = null;
            }

            if (NC20Square5Button != null)
            {
                NC20Square5Button.Dispose();
                NC20Square5Button = null;
            }

            if (NC20Square6Button != null)
            {
                NC20Square6Button.Dispose();
                NC20Square6Button = null;
            }

            if (NC20Square7Button != null)
            {
                NC20Square7Button.Dispose();
                NC20Square7Button = null;
            }

            if (NC20Square8Button != null)
            {
                NC20Square8Button.Dispose();
                NC20Square8Button = null;
            }

            if (NC20Square9Button != null)
            {
                NC20Square9Button.Dispose();
                NC20Square9Button = null;
            }

            if (NC20Square10Button != null)
            {
                NC20Square10Button.Dispose();
                NC20Square10Button = null;
            }

            if (NC20Square11Button != null)
            {
                NC20Square11Button.Dispose();
                NC20Square11Button = null;
            }

            if (NC20Square12Button != null)
            {
                NC20Square12Button.Dispose();
                NC20Square12Button = null;
            }

            if (NC20Square13Button != null)
            {
                NC20Square13Button.Dispose();
                NC20Square13Button = null;
            }

            if (NC20Square14Button != null)
            {
                NC20Square14Button.Dispose();
                NC20Square14Button = null;
            }

            if (NC20Square15Button != null)
            {
                NC20Square15Button.Dispose();
                NC20Square15Button = null;
            }

            if (NC20Square16Button != null)
            {
                NC20Square16Button.Dispose();
                NC20Square16Button = null;
            }

            if (NC20Square17Button != null)
            {
                NC20Square17Button.Dispose();
                NC20Square17Button = null;
            }

            if (NC20Square18Button != null)
            {
                NC20Square18Button.Dispose();
                NC20Square18Button = null;
            }

            if (NC20Square19Button != null)
            {
                NC20Square19Button.Dispose();
                NC20Square19Button = null;
            }

            if (NC20Square20Button != null)
            {
                NC20Square20Button.Dispose();
                NC20Square20Button = null;
            }

            if (NC24NumberCountingView != null)
            {
                NC24NumberCountingView.Dispose();
                NC24NumberCountingView = null;
            }

            if (NC24Square1Button != null)
            {
                NC24Square1Button.Dispose();
                NC24Square1Button = null;
            }

            if (NC24Square2Button != null)
            {
                NC24Square2Button.Dispose();
                NC24Square2Button = null;
            }

            if (NC24Square3Button != null)
            {
                NC24Square3Button.Dispose();
                NC24Square3Button = null;
            }

            if (NC24Square4Button != null)
            {
                NC24Square4Button.Dispose();
                NC24Square4Button = null;
            }

            if (NC24Square5Button != null)
            {
                NC24Square5Button.Dispose();
                NC24Square5Button = null;
            }

            if (NC24Square6Button != null)
            {
                NC24Square6Button.Dispose();
                NC24Square6Button = null;
            }

            if (NC24Square7Button != null)
            {
                NC24Square7Button.Dispose();
                NC24Square7Button = null;
            }

            if (NC24Square8Button != null)
            {
                NC24Square8Button.Dispose();
                NC24Square8Button = null;
            }

            if (NC24Square9Button != null)
            {
                NC24Square9Button.Dispose();
                NC24Square9Button = null;
            }

            if (NC24Square10Button != null)
            {
                NC24Square10Button.Dispose();
                NC24Square10Button = null;
            }

            if (NC24Square11Button != null)
            {
                NC24Square11Button.Dispose();
                NC24Square11Button = null;
            }

            if (NC24Square12Button != null)
            {
                NC24Square12Button.Dispose();
                NC24Square12Button = null;
            }

            if (NC24Square13Button != null)
            {
                NC24Square13Button.Dispose();
                NC24Square13Button = null;
            }

            if (NC24Square14Button != null)
            {
                NC24Square14Button.Dispose();
                NC24Square14Button = null;
            }

            if (NC24Square15Button != null)
            {
                NC24Square15Button.Dispose();
                NC24Square15Button = null;
            }

            if (NC24Square16Button != null)
            {
                NC24Square16Button.Dispose();
                NC24Square16Button = null;
            }

            if (NC24Square17Button != null)
            {
                NC24Square17Button.Dispose();
                NC24Square17Button = null;
            }

            if (NC24Square18Button != null)
            {
                NC24Square18Button.Dispose();
                NC24Square18Button = null;
            }

            if (NC24Square19Button != null)
            {
                NC24Square19Button.Dispose();
                NC24Square19Button = null;
            }

            if (NC24Square20Button != null)
            {
                NC24Square20Button.Dispose();
                NC24Square20Button = null;
            }

            if (NC24Square21Button != null)
            {
                NC24Square21Button.Dispose();
                NC24Square21Button = null;
            }

            if (NC24Square22Button != null)
            {
                NC24Square22Button.Dispose();
                NC24Square22Button = null;
            }

            if (NC24Square23Button != null)
            {
                NC24Square23Button.Dispose();
                NC24Square23Button = null;
            }

            if (NC24Square24Button != null)
            {
                NC24Square24Button.Dispose();
                NC24Square24Button = null;
            }
        }
    }
}
