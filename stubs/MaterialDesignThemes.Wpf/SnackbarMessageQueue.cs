// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue (with the severity overloads of a
// modified MaterialDesignThemes build): a thread-safe queue of messages that a Snackbar shows one
// after another.
using System;
using System.Collections.Generic;
using MaterialDesignThemes.Wpf.Enums;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        internal class Message
        {
            public object Content;
            public SeverityEnum Severity;
            public object ActionContent;
            public Action ActionHandler;
        }

        private readonly Queue<Message> messages = new Queue<Message>();

        public void Enqueue(object content, SeverityEnum severity)
        {
            Enqueue(content, severity, null, null);
        }

        public void Enqueue(object content, SeverityEnum severity, object actionContent, Action actionHandler)
        {
            lock (messages)
            {
                messages.Enqueue(new Message { Content = content, Severity = severity, ActionContent = actionContent, ActionHandler = actionHandler });
            }
        }

        /// <summary>The oldest waiting message, or null when none waits.</summary>
        internal Message TryDequeue()
        {
            lock (messages)
            {
                return messages.Count > 0 ? messages.Dequeue() : null;
            }
        }
    }
}
