using CoreAnimation;
using CoreGraphics;
using ObjCRuntime;
using Foundation;
using System;
using System.Collections.Generic;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using UIKit;
using System.ComponentModel;
using Ixvabex.Mobile.Core.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace Ixvabex.Mobile.iOS.Controllers
{
    [MvxFromStoryboard("MultipleObjectTracking")]
    [MvxChildPresentation]
    [Register("MultipleObjectTrackingTestViewController")]
    public class MultipleObjectTrackingTestViewController : TestViewController<MultipleObjectTrackingTestViewModel>
    {
        bool CircleMovementInitialized;

        public MultipleObjectTrackingTestViewController(IntPtr handle) : base(handle)
        {
            
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<MultipleObjectTrackingTestViewController, MultipleObjectTrackingTestViewModel>();

            set.Bind(ActiveView).For(p => p.Hidden).To(vm => vm.IsTesting).WithConversion("BoolNegation");
            set.Bind(DifficultyLevelLabel).For(p => p.Hidden).To(vm => vm.IsTesting).WithConversion("BoolNegation");
            set.Bind(DifficultyLevelLabel).For(p => p.Text).To(vm => vm.DifficulutyLevel);

            set.Bind(Circle1Button).To(vm => vm.Circle1Command);
            set.Bind(Circle2Button).To(vm => vm.Circle2Command);
            set.Bind(Circle3Button).To(vm => vm.Circle3Command);
            set.Bind(Circle4Button).To(vm => vm.Circle4Command);
            set.Bind(Circle5Button).To(vm => vm.Circle5Command);
            set.Bind(Circle6Button).To(vm => vm.Circle6Command);
            set.Bind(Circle7Button).To(vm => vm.Circle7Command);
            set.Bind(Circle8Button).To(vm => vm.Circle8Command);

            set.Bind(ContinueButton).For(p => p.Hidden).To(vm => vm.ActionButtonShown).WithConversion("BoolNegation");
            set.Bind(ContinueButton).To(vm => vm.ActionBtnCommand);

            set.Apply();
        }

        public void SetMaxLength(UITextField field, int length)
        {
            field.ShouldChangeCharacters = (textField, range, replacementString) =>
            {
                return (textField.Text.Length + replacementString.Length) - range.Length <= length;
            };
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

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(ViewModel.Circle1Image):
                    Circle1Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle1Image), UIControlState.Normal);
                    break;
                case nameof(ViewModel.Circle2Image):
                    Circle2Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle2Image), UIControlState.Normal);
                    break;
                case nameof(ViewModel.Circle3Image):
                    Circle3Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle3Image), UIControlState.Normal);
                    break;
                case nameof(ViewModel.Circle4Image):
                    Circle4Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle4Image), UIControlState.Normal);
                    break;
                case nameof(ViewModel.Circle5Image):
                    Circle5Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle5Image), UIControlState.Normal);
                    break;
                case nameof (ViewModel.Circle6Image):
                    Circle6Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle6Image), UIControlState.Normal);
                    break;
                case nameof (ViewModel.Circle7Image):
                    Circle7Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle7Image), UIControlState.Normal);
                    break;
                case nameof (ViewModel.Circle8Image):
                    Circle8Button.SetBackgroundImage(UIImage.FromBundle(ViewModel.Circle8Image), UIControlState.Normal);
                    break;
                case nameof(ViewModel.WorkingMemoryShown):
                    if (ViewModel.WorkingMemoryShown)
                    {
                        View.BringSubviewToFront(WorkingMemoryView);
                    }
                    else
                    {
                        View.SendSubviewToBack(WorkingMemoryView);
                    }
                        
                    break;
                case nameof (ViewModel.IsStep2Complete):
                    if(ViewModel.IsStep2Complete)
                    {
                        ContinueButton.SetTitle("Submit", UIControlState.Normal);
                    }
                    else
                    {
                        ContinueButton.SetTitle("Begin Test", UIControlState.Normal);
                    }
                    break;
                case nameof (ViewModel.DelayedRecallLabelName):
                    if (string.IsNullOrEmpty(ViewModel.DelayedRecallLabelName))
                    {
                        DelayedRecallLabel.Hidden = true;
                    }
                    else
                    {
                        DelayedRecallLabel.Image = UIImage.FromBundle(ViewModel.DelayedRecallLabelName);
                        DelayedRecallLabel.Hidden = false;
                    }
                    break;
                case nameof(ViewModel.ShouldCirclesMove):
                    if(ViewModel.ShouldCirclesMove && CircleMovementInitialized == false)
                    {
                        CircleMovementInitialized = true;
                        MoveCircles();
                    }
                    break;
                case nameof (ViewModel.IsTesting):

                    if (ViewModel.IsTesting)
                    {
                        View.BringSubviewToFront(ActiveView);
                        ActiveView.Hidden = false;
                        TestImageView.Hidden = true;
                        TestTwoImageView.Hidden = true;
                    }
                    else
                    {
                        View.SendSubviewToBack(ActiveView);
                        ActiveView.Hidden = true;
                        TestImageView.Hidden = false;
                        TestTwoImageView.Hidden = false;
                    }

                    break;
            }

            if(View != null)
                View.BringSubviewToFront(CancelTestBtn);
        }

        public void MoveCircles()
        {
            var objects = new List<UIButton>();
            objects.Add(Circle1Button);
            objects.Add(Circle2Button);
            objects.Add(Circle3Button);
            objects.Add(Circle4Button);
            objects.Add(Circle5Button);
            objects.Add(Circle6Button);
            objects.Add(Circle7Button);
            objects.Add(Circle8Button);

            var viewRect = UIScreen.MainScreen.Bounds;
            var height = viewRect.Height;
            var width = viewRect.Width;

            List<List<Tuple<int, int>>> positions;

            switch(ViewModel.SpeedLevel)
            {
                case 1:
                    positions = ViewModel.GetRandomCoordinates(minNumberOfMovements: 4, maxNumberOfMovements: 5, numberOfCircles: 8,
                                   minX: 24, maxX: Convert.ToInt32(width) - 24,
                                   minY: 24, maxY: Convert.ToInt32(height) - 24);
                    break;
                case 2:
                    positions = ViewModel.GetRandomCoordinates(minNumberOfMovements: 4, maxNumberOfMovements: 5, numberOfCircles: 8,
                                   minX: 24, maxX: Convert.ToInt32(width) - 24,
                                   minY: 24, maxY: Convert.ToInt32(height) - 24);
                    break;
                case 3:
                    positions = ViewModel.GetRandomCoordinates(minNumberOfMovements: 4, maxNumberOfMovements: 5, numberOfCircles: 8,
                                   minX: 24, maxX: Convert.ToInt32(width) - 24,
                                   minY: 24, maxY: Convert.ToInt32(height) - 24);
                    break;
                default:
                    positions = ViewModel.GetRandomCoordinates(minNumberOfMovements: 4, maxNumberOfMovements: 5, numberOfCircles: 8,
                                                   minX: 24, maxX: Convert.ToInt32(width) - 24,
                                                   minY: 24, maxY: Convert.ToInt32(height) - 24);
                    break;
            }


            for (var i = 0; i < 8; i++)
            {
                var position = GetPositionOfCircleNumber(i);
                positions[i].Insert(0, position);
                double[] speeds = new double[positions[i].Count];
                ViewModel.GetSpeedsForCircle(speeds, positions[i], ViewModel.NumberOfSecondsToMove);
                var item = objects[i];
                SetPathForCircle(item, positions[i], speeds, 1);
            }
        }

        private Tuple<int, int> GetPositionOfCircleNumber(int circleNumber)
        {
            switch(circleNumber)
            {
                case 0:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle1Button.Center.X), Convert.ToInt32(Circle1Button.Center.Y));
                }
                case 1:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle2Button.Center.X), Convert.ToInt32(Circle2Button.Center.Y));
                }
                case 2:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle3Button.Center.X), Convert.ToInt32(Circle3Button.Center.Y));
                }
                case 3:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle4Button.Center.X), Convert.ToInt32(Circle4Button.Center.Y));
                }
                case 4:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle5Button.Center.X), Convert.ToInt32(Circle5Button.Center.Y));
                }
                case 5:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle6Button.Center.X), Convert.ToInt32(Circle6Button.Center.Y));
                }
                case 6:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle7Button.Center.X), Convert.ToInt32(Circle7Button.Center.Y));
                }
                case 7:
                {
                    return new Tuple<int, int>(Convert.ToInt32(Circle8Button.Center.X), Convert.ToInt32(Circle8Button.Center.Y));
                }
                default:
                {
                    return null;
                }
            }
        }

        private void SetPathForCircle(UIButton circle, List<Tuple<int, int>> coordsList, double[] speeds, int index)
        {
            if (index == coordsList.Count)
            {
                View.BringSubviewToFront(Circle1Button);
                View.BringSubviewToFront(Circle2Button);
                View.BringSubviewToFront(Circle3Button);
                View.BringSubviewToFront(Circle4Button);
                View.BringSubviewToFront(Circle5Button);
                View.BringSubviewToFront(Circle6Button);
                View.BringSubviewToFront(Circle7Button);
                View.BringSubviewToFront(Circle8Button);
                Circle1Button.Enabled = true;
                Circle2Button.Enabled = true;
                Circle3Button.Enabled = true;
                Circle4Button.Enabled = true;
                Circle5Button.Enabled = true;
                Circle6Button.Enabled = true;
                Circle7Button.Enabled = true;
                Circle8Button.Enabled = true;
                return;
            }

            UIView.Animate(speeds[index - 1], 0, UIViewAnimationOptions.CurveLinear, () => 
            {
                circle.Center = new CGPoint(coordsList[index].Item1, coordsList[index].Item2);
            }, () => {
                SetPathForCircle(circle, coordsList, speeds, index + 1);
            });
        }

        #region Outlets

        [Outlet]
        protected UILabel CountdownLabel { get; set; }

        [Outlet]
        protected UIView CountdownOverlayView { get; set; }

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
        UIButton Circle1Button { get; set; }

        [Outlet]
        UIButton Circle2Button { get; set; }

        [Outlet]
        UIButton Circle3Button { get; set; }

        [Outlet]
        UIButton Circle4Button { get; set; }

        [Outlet]
        UIButton Circle5Button { get; set; }

        [Outlet]
        UIButton Circle6Button { get; set; }

        [Outlet]
        UIButton Circle7Button { get; set; }

        [Outlet]
        UIButton Circle8Button { get; set; }

        [Outlet]
        UIButton ContinueButton { get; set; }

        [Outlet]
        [System.CodeDom.Compiler.GeneratedCode("iOS Designer", "1.0")]
        UILabel DifficultyLevelLabel { get; set; }

        #endregion

        protected override void ReleaseDesignerOutlets()
        {
            if (DifficultyLevelLabel != null)
            {
                DifficultyLevelLabel.Dispose();
                DifficultyLevelLabel = null;
            }
        }
    }
}
