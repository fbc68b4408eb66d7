/*
 * Runs a mobile-number registration screen with three stages, read from the shared
 * MobileAeroCore.Core.Mobile.MobileRegisterStage: NotRegistered asks for a number, NotValidated
 * asks for the PIN, and Validated shows the registered number with a Delete button. ViewDidLoad
 * builds keypad toolbars and sets texts for the current stage. ViewWillAppear clears the fields
 * and calls SetupStageView, whose Setup methods switch visibility, constraint constants, frames
 * and keyboard focus. Get PIN runs RequestPin, which saves the number through the mobile service
 * and polls the shared stage before showing the PIN form. Save PIN checks the code and moves to
 * Validated, while Cancel and Delete bring back the number entry.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using UIKit;
using TinyCore;
using MobnathCore;
using MobnathCore.DataClasses;
using System.Threading.Tasks;
using CoreAnimation;
using CoreGraphics;
using MobnathCore.Utilities;

namespace VELSARA
{
    [Register ("RegisterMobileController")]
    public partial class RegisterMobileController : UIViewController
    {
        /// <summary>
        /// Outlets are set when the view loads from the storyboard. Apart from textInfoText in
        /// SetInfoTextWithLink, every outlet is used without a null check, so all of them must be
        /// connected.
        /// </summary>
        [Outlet]
        UIButton btnBack { get; set; }

        [Outlet]
        UIButton btnCancel { get; set; }

        [Outlet]
        UIButton btnDelete { get; set; }

        [Outlet]
        UIButton btnGetPin { get; set; }

        [Outlet]
        UIButton btnSavePin { get; set; }

        /// <summary>
        /// The Setup methods switch this Constant between the NotReg_ and NotVal_ values.
        /// SetupNotValidated also reads it to place the PIN field.
        /// </summary>
        [Outlet]
        NSLayoutConstraint constraintAbortBtnTop { get; set; }

        [Outlet]
        NSLayoutConstraint constraintSaveBtnTop { get; set; }

        /// <summary>
        /// This label shows the number in the NotValidated and Validated stages and is hidden in
        /// NotRegistered.
        /// </summary>
        [Outlet]
        UILabel labEnteredNumber { get; set; }

        [Outlet]
        UILabel labFormHeader { get; set; }

        [Outlet]
        UILabel labInfoHeader { get; set; }

        [Outlet]
        UILabel labInfoText { get; set; }

        [Outlet]
        UITextField textFieldInputNumber { get; set; }

        /// <summary>
        /// OnBtnSavePinClicked reads the PIN from this field and clears it before the check.
        /// </summary>
        [Outlet]
        UITextField textFieldInputPin { get; set; }

        [Outlet]
        UITextView textInfoText { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.View.BackgroundColor = UIColor.White;

            // set keypad tool bar for the input field
            this.CreateKeyPadToolBar(this.textFieldInputNumber, this.btnGetPin, this.OnKeyPadDoneClicked, this.OnKeyPadCancelClicked);

            // set keypad tool bar for the hidden pin input field
            this.CreateKeyPadToolBar(this.textFieldInputPin, this.btnSavePin, this.OnKeyPadDoneClicked, this.OnKeyPadCancelClicked);

            // SetLanguage runs once, with the stage current at load. The Setup methods that run
            // from ViewWillAppear rewrite the headers for whatever stage holds when the view
            // appears.
            this.SetLanguage(MobileAeroCore.Core.Mobile.MobileRegisterStage);

            this.SetInfoTextWithLink();

            this.btnDelete.SetTitle(I18n.NavRegisterMobileDelete.ToUpper(), UIControlState.Normal);

            this.SetTextFieldBorder(this.textFieldInputNumber);
            // a padding view on the left keeps the number off the rounded border
            this.textFieldInputNumber.LeftView = new UIView(new CGRect(0, 0, 8, NavMobileRegistrationConstraints.InputField_Height));
            // The padding view stays visible whether or not the field is being edited.
            // SetupValidated later colours this LeftView, so it must be created before that method
            // runs.
            this.textFieldInputNumber.LeftViewMode = UITextFieldViewMode.Always;

            this.SetTextFieldBorder(this.textFieldInputPin);

            // This focus only lasts until ViewWillAppear calls SetupStageView, which moves focus
            // to the field or button of the current stage.
            this.textFieldInputPin.BecomeFirstResponder();

            // All five buttons are enabled here, but whether each one shows is decided separately
            // by the Setup methods.
            this.SetButtonsEnabledTo(true);
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            // NavigationController is used without a null check here and in OnBtnBackClicked, so
            // this screen has to be pushed onto a navigation stack.
            NavigationController.SetNavigationBarHidden(true, false);

            // resets the field values as at this point - optimized user experience
            this.textFieldInputNumber.Text = "";
            this.textFieldInputPin.Text = "";
            this.labEnteredNumber.Text = "";
            // The fields are cleared first, so text left from an earlier visit does not survive.
            // SetupNotValidated and SetupValidated then refill the number from MobileNumber.
            this.SetupStageView(MobileAeroCore.Core.Mobile.MobileRegisterStage);
        }

        /// <summary>
        /// Builds a toolbar above the keyboard with Cancel on the left, a flexible space, and Done
        /// on the right. The lambdas capture the field and its button, so the same two handlers
        /// serve both the number field and the PIN field.
        /// </summary>
        private void CreateKeyPadToolBar(UITextField textField, UIButton doneActionButton, Action<UITextField, UIButton> doneAction,
            Action<UITextField> cancelAction)
        {
            var keypadToolBar = new UIToolbar(CGRect.Empty) { BarStyle = UIBarStyle.Default };

            var extraSpace = new UIBarButtonItem(UIBarButtonSystemItem.FlexibleSpace);

            var cancelDoneBtn = new UIBarButtonItem(UIBarButtonSystemItem.Cancel, (s, e) =>
            {
                cancelAction(textField);
            });

            var done = new UIBarButtonItem(UIBarButtonSystemItem.Done, (s, e) =>
            {
                doneAction(textField, doneActionButton);
            });

            keypadToolBar.Items = new[] { cancelDoneBtn, extraSpace, done };
            keypadToolBar.UserInteractionEnabled = true;
            // The toolbar was created with an empty rect, so SizeToFit gives it its real height
            // before it is attached.
            keypadToolBar.SizeToFit();

            // The toolbar appears above the keyboard whenever this field is being edited.
            textField.InputAccessoryView = keypadToolBar;
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            Console.WriteLine("Memory Warning!");
        }

        /// <summary>
        /// Lays out the number-entry stage: only Get PIN is shown among the form buttons, the info
        /// header and texts are visible, and the number field is editable and focused.
        /// </summary>
        private void SetupNotRegistered()
        {
            this.labFormHeader.Text = I18n.NavRegisterMobileForm_NotRegisteredHeader;
            this.labInfoHeader.Text = I18n.NavRegisterMobileInfo_NotRegisteredHeader;
            this.labFormHeader.AccessibilityValue = I18n.NavRegisterMobileFormAx_NotRegisteredHeader;
            this.labInfoHeader.AccessibilityValue = I18n.NavRegisterMobileInfoAx_NotRegisteredHeader;

            this.btnDelete.Hidden = true;
            this.btnGetPin.Hidden = false;
            this.btnCancel.Hidden = true;
            this.btnSavePin.Hidden = true;
            this.labInfoHeader.Hidden = false;

            // The NotReg_ constants place the Cancel and Save buttons for this stage, even though
            // both are hidden here.
            this.constraintAbortBtnTop.Constant = NavMobileRegistrationConstraints.NotReg_AbortBtnTop_Constant;
            this.constraintSaveBtnTop.Constant = NavMobileRegistrationConstraints.NotReg_SaveBtnTop_Constant;

            this.labEnteredNumber.Text = "";

            // after initializing, need to store as top/bottom will be set to false later below
            nfloat inputNumberTop = this.textFieldInputNumber.Frame.Y;
            nfloat labEnteredNumberBottom = this.labEnteredNumber.Frame.Bottom;

            this.textFieldInputNumber.Hidden = false;
            this.textFieldInputNumber.UserInteractionEnabled = true;

            this.labEnteredNumber.Hidden = true;
            this.textFieldInputPin.Hidden = true;
            this.labInfoText.Hidden = false;
            this.textInfoText.Hidden = false;

            //property changes animation: textFieldInputNumber takes full view height here as none of the other elements is visible
            this.textFieldInputNumber.Text = "";
            // The number field is stretched from its own top down to the bottom of the
            // entered-number label, taking over the label's space. For example, a field top of 100
            // and a label bottom of 160 give a height of 60.
            this.textFieldInputNumber.Frame = new CoreGraphics.CGRect(this.textFieldInputNumber.Frame.X, inputNumberTop, this.textFieldInputNumber.Frame.Width, labEnteredNumberBottom - inputNumberTop);
            // Focusing the field brings up its keyboard with the Cancel/Done toolbar.
            this.textFieldInputNumber.BecomeFirstResponder();
            this.SetTextFieldBorder(this.textFieldInputNumber);
        }

        /// <summary>
        /// Lays out the PIN stage: Cancel and Save replace Get PIN, the number moves into a
        /// read-only label, and the PIN field is shown and focused.
        /// </summary>
        private void SetupNotValidated()
        {
            this.labFormHeader.Text = I18n.NavRegisterMobileForm_NotValidatedHeader;
            this.labInfoHeader.Text = I18n.NavRegisterMobileInfo_NotValidatedHeader;
            this.labFormHeader.AccessibilityValue = I18n.NavRegisterMobileForm_NotValidatedHeaderAx;
            this.labInfoHeader.AccessibilityValue = I18n.NavRegisterMobileInfo_NotValidatedHeaderAx;

            this.btnDelete.Hidden = true;
            this.btnGetPin.Hidden = true;
            this.btnCancel.Hidden = false;
            this.btnSavePin.Hidden = false;

            this.labEnteredNumber.Hidden = false;
            this.textFieldInputNumber.Hidden = true;
            this.textFieldInputPin.Hidden = false;
            this.labInfoText.Hidden = true;
            this.textInfoText.Hidden = true;

            this.constraintAbortBtnTop.Constant = NavMobileRegistrationConstraints.NotVal_AbortBtnTop_Constant;
            this.constraintSaveBtnTop.Constant = NavMobileRegistrationConstraints.NotVal_SaveBtnTop_Constant;

            // The label shows the number the PIN was sent to, also when the form is shown again.
            this.labEnteredNumber.Text = MobileAeroCore.Core.Mobile.MobileNumber;
            // The number field is emptied here, and SetupValidated refills it from MobileNumber.
            this.textFieldInputNumber.Text = "";

            //property changes animation
            this.labEnteredNumber.Frame = new CoreGraphics.CGRect(this.labFormHeader.Frame.X, this.textFieldInputNumber.Frame.Y,
                this.labFormHeader.Frame.Width, NavMobileRegistrationConstraints.InputLabel_Height);
            // The PIN field's top is the Cancel constraint constant plus the Cancel button's
            // height, minus half a point. For example, a constant of 200 and a height of 44 give
            // 243.5.
            this.textFieldInputPin.Frame = new CoreGraphics.CGRect(this.labFormHeader.Frame.X, this.constraintAbortBtnTop.Constant + this.btnCancel.Frame.Height - 0.5f,
                this.labFormHeader.Frame.Width, NavMobileRegistrationConstraints.InputField_Height);
            // The hidden number field is given the label's position and height.
            this.textFieldInputNumber.Frame = new CoreGraphics.CGRect(this.labFormHeader.Frame.X, this.labEnteredNumber.Frame.Y,
                this.labFormHeader.Frame.Width, this.labEnteredNumber.Frame.Bottom - this.labEnteredNumber.Frame.Top);
            // Focus moves to the PIN field, so its keyboard appears.
            this.textFieldInputPin.BecomeFirstResponder();

            this.textFieldInputPin.Text = "";
            this.SetTextFieldBorder(this.textFieldInputPin);
        }

        /// <summary>
        /// Lays out the Validated stage: only Delete and Back are shown among the buttons, and the
        /// info texts are hidden.
        /// </summary>
        private void SetupValidated()
        {
            this.labFormHeader.Text = I18n.NavRegisterMobileForm_ValidatedHeader;

            this.btnDelete.Hidden = false;
            this.btnGetPin.Hidden = true;
            this.btnCancel.Hidden = true;
            this.btnSavePin.Hidden = true;
            this.btnBack.Hidden = false;

            this.labEnteredNumber.Hidden = false;
            this.textFieldInputNumber.Hidden = false;
            this.textFieldInputPin.Hidden = true;
            this.labInfoHeader.Hidden = true;
            this.labInfoText.Hidden = true;
            this.textInfoText.Hidden = true;

            // SetupNotValidated has cleared textFieldInputNumber, so the field is given the registered
            // number first; the label (here and after the animation) shows it from the field.
            this.textFieldInputNumber.Text = MobileAeroCore.Core.Mobile.MobileNumber;
            this.labEnteredNumber.Text = this.textFieldInputNumber.Text;

            // textFieldInputNumber should now be disabled, as no action is possible here - deactivated for validated things
            this.textFieldInputNumber.UserInteractionEnabled = false;
            // ViewDidLoad gives the number field its LeftView.
            this.textFieldInputNumber.LeftView.BackgroundColor = UIColor.White;
            this.btnBack.BecomeFirstResponder();
        }

        /// <summary>
        /// Sets texts for the given stage, with fewer texts for the later stages. Any stage other
        /// than the three known ones shows a failure HUD and returns to the root controller.
        /// </summary>
        private void SetLanguage(Stage stage)
        {
            if (stage == Stage.NotRegistered)
            {
                this.labFormHeader.Text = I18n.NavRegisterMobileForm_NotRegisteredHeader;
                this.labInfoHeader.Text = I18n.NavRegisterMobileInfo_NotRegisteredHeader;
                this.labInfoText.Text = I18n.NavRegisterMobileInfo_NotRegisteredText;
                this.labFormHeader.AccessibilityValue = I18n.NavRegisterMobileFormAx_NotRegisteredHeader;
                this.labInfoHeader.AccessibilityValue = I18n.NavRegisterMobileInfoAx_NotRegisteredHeader;
                this.labInfoText.AccessibilityValue = I18n.NavRegisterMobileInfoAx_NotRegisteredText;
            }
            else if (stage == Stage.NotValidated)
            {
                this.labFormHeader.Text = I18n.NavRegisterMobileForm_NotValidatedHeader;
                this.labInfoHeader.Text = I18n.NavRegisterMobileInfo_NotValidatedHeader;
                this.labInfoText.Text = I18n.NavRegisterMobileInfo_NotValidatedText;
            }
            else if (stage == Stage.Validated)
            {
                this.labFormHeader.Text = I18n.NavRegisterMobileForm_ValidatedHeader;
            }
            else
            {
                string errorString = I18n.Get("NavRegisterMobileError", true);
                // The message is the localized error, a line break, then "stage = " followed by
                // the stage value.
                MBProgressHUD.ShowFailure(errorString + Environment.NewLine + "stage = " + stage);
                MobileAeroCore.Core.Mobile.ShowRootController();
            }
        }

        private void SetBackBtn()
        {
            var logo = new UIImageView(UIImage.FromBundle("iWind_Logo.png"));
            logo.Frame = new CoreGraphics.CGRect(0, 0, NavMobileRegistrationConstraints.UI_Logo_Width, NavMobileRegistrationConstraints.UI_Logo_Height);

            UIBarButtonItem item = new UIBarButtonItem(logo);
            NavigationController.NavigationBar.BackItem.LeftBarButtonItem = item;
            this.btnBack.Layer.BackgroundColor = UIColor.White.CGColor;
            this.btnBack.BackgroundColor = UIColor.Clear;
        }

        /// <summary>
        /// The {{Link}} placeholder in the localized text is replaced by a single space. The null
        /// check leaves the view untouched when the outlet is not connected.
        /// </summary>
        private void SetInfoTextWithLink()
        {
            if (textInfoText != null)
            {
                textInfoText.Font = UIFont.FromName("Helvetica", (nfloat)13.0);
                textInfoText.Text = I18n.MenuRegisterMobileBtnLinkDesc.Replace("{{Link}}"," ");
                textInfoText.TextColor = UIColor.Black;
            }
        }

        /// <summary>
        /// Gives a view rounded 5-point corners, a half-point border and a clear background on both
        /// the view and its layer. It runs again after the Setup methods replace frames.
        /// </summary>
        private void SetTextFieldBorder(UIView elem)
        {
            elem.Layer.CornerRadius = 5.0f;
            elem.Layer.BorderWidth = 0.5f;
            elem.Layer.BackgroundColor = UIColor.Clear.CGColor;
            elem.BackgroundColor = UIColor.Clear;
        }

        /// <summary>
        /// For a stage outside the three known ones, the view is left as it is and the root
        /// controller is shown.
        /// </summary>
        private void SetupStageView(Stage stage)
        {
            if (stage == Stage.NotRegistered)
                this.SetupNotRegistered();
            else if (stage == Stage.NotValidated)
                this.SetupNotValidated();
            else if (stage == Stage.Validated)
                this.SetupValidated();
            else
                MobileAeroCore.Core.Mobile.ShowRootController();
        }

        [Action("OnBtnBackClicked:")]
        private void OnBtnBackClicked(NSObject sender)
        {
            // Back abandons a registration that is still waiting for its PIN; a validation is kept.
            if (MobileAeroCore.Core.Mobile.MobileRegisterStage != Stage.Validated)
                MobileAeroCore.Core.Mobile.MobileRegisterStage = Stage.NotRegistered;
            // This pops to the root with animation. OnBtnSavePinClicked also calls this method
            // with a null sender.
            this.NavigationController.PopToRootViewController(true);
        }

        [Action("OnBtnGetPinClicked:")]
        private void OnBtnGetPinClicked(Foundation.NSObject sender)
        {
            // The number is passed as typed. The keypad Done path reaches this button only when
            // the field is not empty.
            this.RequestPin(this.textFieldInputNumber.Text);
        }

        [Action("OnBtnSavePinClicked:")]
        private void OnBtnSavePinClicked(NSObject sender)
        {
            // The PIN keyboard is dismissed before the loading HUD appears.
            this.textFieldInputPin.ResignFirstResponder();

            MBProgressHUD.ShowLoading();

            // The PIN is copied before the field is cleared, so the field is empty whether the
            // check succeeds or fails.
            string pin = this.textFieldInputPin.Text;
            this.textFieldInputPin.Text = "";

            IWindMobileService ms = MobileAeroCore.Core.IOSMobileService;

            try
            {
                // IsCodeMatching reports through a callback with a null exception on success. The
                // UI work is wrapped in InvokeOnMainThread, so it runs on the main thread
                // whichever thread the callback uses.
                ms.IsCodeMatching(pin, (exception) =>
                {
                    this.InvokeOnMainThread(() =>
                    {
                        MBProgressHUD.HideLoading();
                        if (exception != null)
                        {
                            // On a failed check the error is shown and the app returns to the root
                            // controller, leaving this screen.
                            MBProgressHUD.ShowFailure(exception);
                            MobileAeroCore.Core.Mobile.ShowRootController();
                        }
                        else
                        {
                            this.AnimateToValidated();
                            this.SetButtonsEnabledTo(true);
                            // In Call mode a successful validation also leaves the screen.
                            // OnBtnBackClicked keeps the validated stage and pops to the root.
                            if (MobileAeroCore.Core.Mobile.MobileRegisterMode == MobileRegisterMode.Call)
                            {
                                this.OnBtnBackClicked(null);
                            }
                        }
                    });
                });
            }
            catch (Exception)
            {
                // This catch only covers exceptions thrown while starting IsCodeMatching. It hides
                // the HUD so loading is not left on screen, and errors raised inside the callback
                // do not reach it.
                MBProgressHUD.HideLoading();
            }
        }

        [Action("OnBtnCancelClicked:")]
        private void OnBtnCancelClicked(NSObject sender)
        {
            // Cancel drops the PIN keyboard and animates back to number entry.
            this.textFieldInputPin.ResignFirstResponder();
            this.AnimateValToNotReg();
            this.SetButtonsEnabledTo(true);
        }

        [Action("OnBtnDeleteClicked:")]
        private void OnBtnDeleteClicked(NSObject sender)
        {
            // Delete clears the stored values and returns the form to number entry.
            this.DeleteStoredNumberAndResetFieldValues();
        }

        /// <summary>
        /// All five buttons are switched together, whether or not they are currently visible.
        /// </summary>
        private void SetButtonsEnabledTo(bool enabledState)
        {
            this.btnBack.Enabled = enabledState;
            this.btnCancel.Enabled = enabledState;
            this.btnDelete.Enabled = enabledState;
            this.btnGetPin.Enabled = enabledState;
            this.btnSavePin.Enabled = enabledState;
        }

        /// <summary>
        /// Both fields are cleared, whichever one's toolbar was used, and then that field loses
        /// focus.
        /// </summary>
        private void OnKeyPadCancelClicked(UITextField textField)
        {
            this.textFieldInputNumber.Text = "";
            this.textFieldInputPin.Text = "";
            textField.ResignFirstResponder();
        }

        /// <summary>
        /// For non-empty text, the paired button's TouchUpInside is sent, running its action as a
        /// tap would: the number field fires Get PIN and the PIN field fires Save PIN. Null or
        /// empty text shakes the field instead.
        /// </summary>
        private void OnKeyPadDoneClicked(UITextField textField, UIButton actionButton)
        {
            if ((textField.Text != null) && (textField.Text.Length > 0))
            {
                actionButton.SendActionForControlEvents(UIControlEvent.TouchUpInside);
            }
            else
            {
                this.ShakeAnimation(textField);
            }
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this method rather than into it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private async void RequestPin(string mobileNumber)
        {
            // EndEditing(true) forces any field being edited to give up focus.
            this.View.EndEditing(true);

            IOSMobileService ms = MobileAeroCore.Core.IOSMobileService;

            this.textFieldInputNumber.ResignFirstResponder();

            // The passphrase is set on the service before SaveMobileNumber is called.
            ms.SetSecurePassphrase(MobileAeroCore.Core.Mobile.GetSdkPassphrase());

            MBProgressHUD.ShowLoading();
            // The Action is built and invoked at once, so SaveMobileNumber is called on the
            // current thread.
            new Action(() =>
            {
                ms.SaveMobileNumber(mobileNumber, (exception) =>
                {
                    // The lambda runs on the main thread, so each await of Task.Delay resumes
                    // there and the UI updates after the delay run on the main thread.
                    this.InvokeOnMainThread(async () =>
                    {
                        MBProgressHUD.HideLoading();
                        if (exception != null)
                        {
                            // The exception message is mapped to an error key by GetErrorString,
                            // and that key is then localized.
                            string errorString = I18n.Get(MobileAeroCore.Core.Context.Locals.GetErrorString(exception.Message), true);
                            MBProgressHUD.ShowFailure(errorString);
                            MobileAeroCore.Core.Mobile.ShowRootController();
                        }
                        else
                        {
                            // After the number is saved, the stage is set to NotValidated once and
                            // re-read every 4 seconds for at most 90 seconds. If it still reads
                            // NotValidated after a delay, the PIN form is shown and the loop
                            // returns. If something else changes the stage first (Back abandons the
                            // registration), that stage is kept and the loop runs out.
                            DateTime TimeOutTime = DateTime.UtcNow.AddSeconds(90);
                            bool exit = false;
                            MobileAeroCore.Core.Mobile.MobileRegisterStage = Stage.NotValidated;
                            while (!exit)
                            {
                                // The stage was just set to NotValidated, so unless something
                                // changes it within these 4 seconds, the first read finds it and
                                // the loop returns.
                                await Task.Delay(4000);
                                string stageString = MobileAeroCore.Core.Mobile.MobileRegisterStage.GetStringValue();
                                if (stageString.Equals(Stage.NotValidated.GetStringValue()) == true)
                                {
                                    // The label takes the number as passed in, not as the field
                                    // now reads.
                                    this.labEnteredNumber.Text = mobileNumber;
                                    this.AnimateBetweenNotRegAndNotVal(Stage.NotValidated);
                                    this.SetButtonsEnabledTo(true);
                                    return;
                                }
                                // The loop exits once the current time passes the timeout. With
                                // 4-second delays, the check first passes on roughly the 23rd
                                // read, near 92 seconds.
                                if (DateTime.Compare(DateTime.UtcNow, TimeOutTime) > 0) exit = true;
                            }
                        }
                    });
                });
            }).Invoke();
        }

        /// <summary>
        /// Clears the number field, removes the stored mobile values through the service, and lays
        /// out the number-entry stage.
        /// </summary>
        private void DeleteStoredNumberAndResetFieldValues()
        {
            this.textFieldInputPin.ResignFirstResponder();
            this.textFieldInputNumber.Text = "";
            
            MobileAeroCore.Core.IOSMobileService.DeleteAllMobileKeyValues();

            this.AnimateBetweenNotRegAndNotVal(Stage.NotRegistered);
        }

        /// <summary>
        /// No UIView.Animate is used here. The tops of the info header, info text, Save and Cancel
        /// buttons are recorded, the destination Setup runs, and those four views are moved back to
        /// their recorded tops. Any other destination returns after the reads, with nothing
        /// changed.
        /// </summary>
        private void AnimateBetweenNotRegAndNotVal(Stage destination)
        {
            // First, need top of the info labels for animation destination
            nfloat infoHeaderTop = this.labInfoHeader.Frame.Y;
            nfloat infoTextTop = this.labInfoText.Frame.Y;
            nfloat saveBtnTop = this.btnSavePin.Frame.Y;
            nfloat abortBtnTop = this.btnCancel.Frame.Y;

            if (destination == Stage.NotRegistered)
                this.SetupNotRegistered();
            else if (destination == Stage.NotValidated)
                this.SetupNotValidated();
            else return; // currently no other destination planned for this page

            // Now able to set all their targets
            this.labInfoHeader.Frame = new CoreGraphics.CGRect(this.labInfoHeader.Frame.X, infoHeaderTop, this.labInfoHeader.Frame.Width, this.labInfoHeader.Frame.Height);
            this.labInfoText.Frame = new CoreGraphics.CGRect(this.labInfoText.Frame.X, infoTextTop, this.labInfoText.Frame.Width, this.labInfoText.Frame.Height);
            this.btnSavePin.Frame = new CoreGraphics.CGRect(this.btnSavePin.Frame.X, saveBtnTop, this.btnSavePin.Frame.Width, this.btnSavePin.Frame.Height);
            this.btnCancel.Frame = new CoreGraphics.CGRect(this.btnCancel.Frame.X, abortBtnTop, this.btnCancel.Frame.Width, this.btnCancel.Frame.Height);
        }

        /// <summary>
        /// The header centre and the tops of the info text and number label are recorded, then
        /// SetupValidated runs. Those views are animated linearly back to their recorded positions
        /// over the current CATransaction duration.
        /// </summary>
        private void AnimateToValidated()
        {
            // First, need formHeader center for animation destination
            nfloat originalFormHeaderCenter = this.labFormHeader.Center.Y;
            nfloat originalInfoTextTop = this.labInfoText.Frame.Y;
            nfloat labEnteredNumberTop = this.labEnteredNumber.Frame.Y;

            // destinations should be set here
            this.SetupValidated();

            // Now set all animation targets
            UIView.Animate(CATransaction.AnimationDuration, 0, UIViewAnimationOptions.CurveLinear, () =>
            {
                this.labFormHeader.Center = new CoreGraphics.CGPoint(this.labFormHeader.Center.X, originalFormHeaderCenter);
                this.labEnteredNumber.Frame = new CoreGraphics.CGRect(this.labEnteredNumber.Frame.X, labEnteredNumberTop, this.labEnteredNumber.Frame.Width, this.labEnteredNumber.Frame.Height);
                this.labInfoText.Frame = new CoreGraphics.CGRect(this.labInfoText.Frame.X, originalInfoTextTop, this.labInfoText.Frame.Width, this.labInfoText.Frame.Height);
            }, () =>
            {
                // The completion runs SetupValidated a second time through SetupStageView, then
                // shows the number again and unregisters call and SMS handling.
                this.SetupStageView(Stage.Validated);
                this.labEnteredNumber.Hidden = false;
                this.labEnteredNumber.Text = this.textFieldInputNumber.Text;
                MobileAeroCore.Core.Mobile.UnregisterForCallAndSms();
            });
        }

        /// <summary>
        /// Records positions from the PIN layout, runs SetupNotRegistered, which stretches the
        /// number field, then animates the label, field, info text and buttons to the recorded
        /// positions.
        /// </summary>
        private void AnimateValToNotReg()
        {
            nfloat originalFormHeaderCenter = this.labFormHeader.Center.Y;
            nfloat labEnteredNumberBottom = this.labEnteredNumber.Frame.Bottom;
            nfloat textFieldInputNumberTop = this.textFieldInputNumber.Frame.Y;
            nfloat textFieldInputNumberHeight = this.textFieldInputNumber.Bounds.Height;
            nfloat infoTextTop = this.labInfoText.Frame.Y;
            nfloat saveBtnTop = this.btnSavePin.Frame.Y;
            nfloat abortBtnTop = this.btnCancel.Frame.Y;

            this.SetupNotRegistered();

            UIView.Animate(CATransaction.AnimationDuration, 0, UIViewAnimationOptions.CurveLinear, () =>
            {
                this.labFormHeader.Center = new CGPoint(this.labFormHeader.Center.X, originalFormHeaderCenter);
                this.labEnteredNumber.Frame = new CoreGraphics.CGRect(this.labFormHeader.Frame.X, textFieldInputNumberTop
                    , this.labFormHeader.Frame.Width, labEnteredNumberBottom - textFieldInputNumberTop);
                this.textFieldInputNumber.Frame = new CGRect(this.labFormHeader.Frame.X, textFieldInputNumberTop,
                    this.labFormHeader.Frame.Width, textFieldInputNumberHeight);
                // The info text is given the same height as the label span. For example, a field
                // top of 100 and a label bottom of 160 give a height of 60.
                this.labInfoText.Frame = new CoreGraphics.CGRect(this.labInfoText.Frame.X, infoTextTop, this.labInfoText.Frame.Width, labEnteredNumberBottom - textFieldInputNumberTop);
                this.btnSavePin.Frame = new CoreGraphics.CGRect(this.btnSavePin.Frame.X, saveBtnTop, this.btnSavePin.Frame.Width, this.btnSavePin.Frame.Height);
                this.btnCancel.Frame = new CoreGraphics.CGRect(this.btnCancel.Frame.X, abortBtnTop, this.btnCancel.Frame.Width, this.btnCancel.Frame.Height);
            }, () =>
            {

                // Once the animation ends, the label is hidden and the number field is shown,
                // focused and emptied.
                this.labEnteredNumber.Hidden = true;
                this.textFieldInputNumber.Hidden = false;
                this.textFieldInputNumber.BecomeFirstResponder();
                this.textFieldInputNumber.Text = "";

            });
        }

        private void ShakeAnimation(UIView target)
        {
            // The layer is moved from where it rests to 15 points right of it. Each half-swing lasts
            // 0.07 seconds and auto-reverses four times, about 0.56 seconds in total. The
            // animation is keyed "position", so a new shake replaces one still running.
            var animation = CABasicAnimation.FromKeyPath ("transform.translation.x");
			animation.Duration = 0.07f;
			animation.RepeatCount= 4;
			animation.AutoReverses = true;
			animation.From = NSNumber.FromFloat (0f);
			animation.To = NSNumber.FromFloat (15f);
			target.Layer.AddAnimation(animation, "position");
        }

        /// <summary>
        /// Every outlet that is still set is disposed and then set to null, so a second call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnBack != null) {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnCancel != null) {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnDelete != null) {
                btnDelete.Dispose();
                btnDelete = null;
            }

            if (btnGetPin != null) {
                btnGetPin.Dispose();
                btnGetPin = null;
            }

            if (btnSavePin != null) {
                btnSavePin.Dispose();
                btnSavePin = null;
            }

            if (constraintAbortBtnTop != null) {
                constraintAbortBtnTop.Dispose();
                constraintAbortBtnTop = null;
            }

            if (constraintSaveBtnTop != null) {
                constraintSaveBtnTop.Dispose();
                constraintSaveBtnTop = null;
            }

            if (labEnteredNumber != null) {
                labEnteredNumber.Dispose();
                labEnteredNumber = null;
            }

            if (labFormHeader != null) {
                labFormHeader.Dispose();
                labFormHeader = null;
            }

            if (labInfoHeader != null) {
                labInfoHeader.Dispose();
                labInfoHeader = null;
            }

            if (labInfoText != null) {
                labInfoText.Dispose();
                labInfoText = null;
            }

            if (textFieldInputNumber != null) {
                textFieldInputNumber.Dispose();
                textFieldInputNumber = null;
            }

            if (textFieldInputPin != null) {
                textFieldInputPin.Dispose();
                textFieldInputPin = null;
            }

            if (textInfoText != null) {
                textInfoText.Dispose();
                textInfoText = null;
            }
        }
	}
}
