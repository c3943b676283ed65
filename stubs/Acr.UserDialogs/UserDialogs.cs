// Stand-in for Acr.UserDialogs: no screen, so each dialog is written as a line to Log (and raised
// through Shown) for the host to read; confirms and prompts take their answer from Answers, which the
// host fills ("no", "false" or "cancel" declines a confirm; any other text accepts it or is the
// prompt's input), and with no answer queued a confirm is accepted and a prompt gives OK with empty text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "");

        void Toast(string message);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// What the dialogs have shown, one line each.
        /// </summary>
        public static List<string> Log { get; } = new List<string>();

        public static event Action<string> Shown;

        /// <summary>
        /// Answers for the next confirms and prompts, in order.
        /// </summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Show($"Alert: {title}: {message}");
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            Show($"Confirm: {title}: {message}");
            var ok = !Answers.TryDequeue(out var answer)
                || !(answer.Equals("no", StringComparison.OrdinalIgnoreCase)
                     || answer.Equals("false", StringComparison.OrdinalIgnoreCase)
                     || answer.Equals("cancel", StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(ok);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "")
        {
            Show($"Prompt: {title}: {message}");
            return Task.FromResult(new PromptResult(true, Answers.TryDequeue(out var answer) ? answer : string.Empty));
        }

        public void Toast(string message)
        {
            Show($"Toast: {message}");
        }

        public void ShowLoading(string title = null)
        {
            Show($"Loading: {title}");
        }

        public void HideLoading()
        {
            Show("Loading done");
        }

        static void Show(string line)
        {
            lock (Log)
            {
                Log.Add(line);
            }
            Shown?.Invoke(line);
        }
    }
}
