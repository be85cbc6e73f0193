// Stand-in for Acr.UserDialogs (not served here): the dialog interface and the config, result and
// enum types the app uses.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Dialog interface the app calls, plus the types around it. The config classes have Set and
    /// Add methods that change the object and return it, so calls can be chained. Enums cover
    /// input, mask and picker styles, and result classes pair Ok with the chosen value. Callers get
    /// the implementation from UserDialogs.Instance.
    /// </summary>
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        IDisposable ActionSheet(ActionSheetConfig config);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);

        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);

        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();
    }

    public static class UserDialogs
    {
        /// <summary>
        /// Starts as the console dialogs, and Init ignores its factory and leaves Instance as it
        /// is; in the library, Init sets Instance to the Android dialogs built on that factory.
        /// </summary>
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();

        // The Android Setup hands over a factory for the top activity; a console needs none.
        public static void Init(Func<object> topActivityFactory)
        {
        }
    }

    public enum InputType
    {
        Default,
        Password,
        Phone
    }

    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public enum iOSPickerStyle
    {
        Auto,
        Compact,
        Inline,
        Wheels
    }

    public enum DialogStyle
    {
        Calendar,
        Spinner
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig SetOkText(string text)
        {
            OkText = text;
            return this;
        }

        public ConfirmConfig SetCancelText(string text)
        {
            CancelText = text;
            return this;
        }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }

        public Action Action { get; set; }

        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public ActionSheetOption Cancel { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public bool IsCancellable { get; set; } = true;

        public DateTime? SelectedDate { get; set; }

        public DateTime? MinimumDate { get; set; }

        public DateTime? MaximumDate { get; set; }

        public DateTimeKind UnspecifiedDateTimeKindReplacement { get; set; } = DateTimeKind.Unspecified;

        public int? AndroidStyleId { get; set; }

        public iOSPickerStyle iOSPickerStyle { get; set; }
    }

    public class TimePromptConfig
    {
        public string Title { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public bool IsCancellable { get; set; } = true;

        public TimeSpan? SelectedTime { get; set; }

        public int MinuteInterval { get; set; } = 1;

        public iOSPickerStyle iOSPickerStyle { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }

        public string Value { get; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }

        public TimeSpan SelectedTime { get; }
    }
}
