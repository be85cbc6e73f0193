// Stand-in for Acr.UserDialogs (not served here): dialogs for a console. Alerts print; confirms,
// action sheets, prompts and date and time prompts print the choices and read the answer from Input.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Answers every dialog from text. Ask prints the question and reads one trimmed line from
    /// Input under a shared static lock, so questions from several threads do not interleave, and
    /// every returned Task has already finished once that line is read. No method looks at
    /// cancelToken, and Alert ignores okText. The library instead shows Android dialogs, finishes
    /// the task when the user answers and dismisses the dialog on cancellation.
    /// </summary>
    public class ConsoleUserDialogs : IUserDialogs
    {
        private static readonly object _lock = new object();
        private static TextReader _input;

        // Where answers are read from; a test can set its own reader.
        public static TextReader Input
        {
            get => _input ?? Console.In;
            set => _input = value;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Console.WriteLine(string.IsNullOrEmpty(title) ? $"[Alert] {message}" : $"[Alert] {title}: {message}");
            return new Closer();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answer = Ask($"[Confirm] {config.Title}: {config.Message}{Environment.NewLine}  y = {config.OkText}, anything else = {config.CancelText} > ");
            // Only y, in either case, counts as OK; an empty line, any other text or the end of
            // input gives false.
            return Task.FromResult(string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase));
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Console.WriteLine($"[Action sheet] {config.Title}");
            if (!string.IsNullOrEmpty(config.Message))
            {
                Console.WriteLine($"  {config.Message}");
            }
            for (var i = 0; i < config.Options.Count; i++)
            {
                Console.WriteLine($"  {i + 1}. {config.Options[i].Text}");
            }
            var chosen = AskNumber(config.Options.Count, config.Cancel?.Text);
            var option = chosen > 0 ? config.Options[chosen - 1] : config.Cancel;
            option?.Action?.Invoke();
            return new Closer();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var sheet = new ActionSheetConfig().SetTitle(title);
            string result = cancel;
            foreach (var button in buttons)
            {
                // Each option's action overwrites result, so the returned text is the chosen
                // button's; when 0 or an unknown number is entered it stays as cancel, which may
                // be null.
                sheet.Add(button, () => result = button);
            }
            if (destructive != null)
            {
                sheet.Add(destructive, () => result = destructive);
            }
            if (cancel != null)
            {
                sheet.SetCancel(cancel);
            }
            ActionSheet(sheet);
            return Task.FromResult(result);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            var answer = Ask($"[Prompt] {title}: {message}{Environment.NewLine}  {placeholder} (- = {cancelText ?? "Cancel"}) > ");
            var cancelled = answer == null || answer == "-";
            return Task.FromResult(new PromptResult(!cancelled, cancelled ? string.Empty : answer));
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var selected = config.SelectedDate ?? DateTime.Today;
            var range = $"{config.MinimumDate?.ToString("yyyy-MM-dd") ?? "..."} to {config.MaximumDate?.ToString("yyyy-MM-dd") ?? "..."}";
            while (true)
            {
                var answer = Ask($"[Date] {config.Title} ({range}){Environment.NewLine}  yyyy-MM-dd, empty = {selected:yyyy-MM-dd}, - = {config.CancelText} > ");
                if (answer == null || answer == "-")
                {
                    return Task.FromResult(new DatePromptResult(false, WithKind(selected, config)));
                }
                if (answer.Length == 0)
                {
                    return Task.FromResult(new DatePromptResult(true, WithKind(selected, config)));
                }
                if (DateTime.TryParse(answer, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                    && (config.MinimumDate == null || date.Date >= config.MinimumDate.Value.Date)
                    && (config.MaximumDate == null || date.Date <= config.MaximumDate.Value.Date))
                {
                    return Task.FromResult(new DatePromptResult(true, WithKind(date, config)));
                }
                Console.WriteLine("  Not a date in range.");
            }
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var selected = config.SelectedTime ?? TimeSpan.Zero;
            while (true)
            {
                var answer = Ask($"[Time] {config.Title}{Environment.NewLine}  HH:mm, empty = {selected:hh\\:mm}, - = {config.CancelText} > ");
                if (answer == null || answer == "-")
                {
                    return Task.FromResult(new TimePromptResult(false, selected));
                }
                if (answer.Length == 0)
                {
                    return Task.FromResult(new TimePromptResult(true, selected));
                }
                if (TimeSpan.TryParse(answer, CultureInfo.InvariantCulture, out var time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1))
                {
                    return Task.FromResult(new TimePromptResult(true, time));
                }
                Console.WriteLine("  Not a time of day.");
            }
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Console.WriteLine($"[Loading] {title}");
        }

        /// <summary>
        /// Does nothing here; the library hides the loading dialog that ShowLoading opened.
        /// </summary>
        public void HideLoading()
        {
        }

        private static DateTime WithKind(DateTime date, DatePromptConfig config)
            => date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, config.UnspecifiedDateTimeKindReplacement) : date;

        // Prints the question and returns the trimmed answer, or null at the end of the input.
        private static string Ask(string question)
        {
            lock (_lock)
            {
                Console.Write(question);
                var answer = Input.ReadLine()?.Trim();
                if (_input != null || Console.IsInputRedirected)
                {
                    // The answer was not typed on the terminal, so end the question's line here.
                    Console.WriteLine(answer);
                }
                return answer;
            }
        }

        // Returns the chosen option number, or 0 for cancel (also at an empty, unknown or missing answer).
        private static int AskNumber(int count, string cancelText)
        {
            var answer = Ask($"  0. {cancelText ?? "Cancel"}{Environment.NewLine}  > ");
            return int.TryParse(answer, out var chosen) && chosen >= 1 && chosen <= count ? chosen : 0;
        }

        private class Closer : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
