/*
 * Holds plain data classes only. A sender fills one and the receivers registered for that type
 * read it; where a type has Notification, it carries a short tag such as "GotoMainMenu".
 */
using System;

namespace Ui.Kiosk
{
    // The messages the screens send each other through WeakReferenceMessenger.Default.

    public class KeyboardWindowMessage
    {
        /// <summary>
        /// One message carries the whole keyboard state: the text so far, cursor indexes, entry
        /// length, deletion counts and direction flags.
        /// </summary>
        public string AllUserEntry { get; set; }
        public string InputScope { get; set; }
        public string LetterEntry { get; set; }
        public string TextBoxName { get; set; }
        public string HideEntryForPasswords { get; set; }
        public int CurrentIndex { get; set; }
        public int NextIndex { get; set; }
        public int EntryLength { get; set; }
        public int CountOfDeletingLetters { get; set; }
        public bool isKeyboardOpen { get; set; }
        public bool isMoveLeft { get; set; }
        public bool isMoveRight { get; set; }
        public bool isDeleteLastLetter { get; set; }
        public bool isDeleteLetters { get; set; }
        public bool MakeInitialCapital { get; set; }
    }

    public class DialogTimeoutMessage
    {
        public string Name { get; set; }
        public int Timeout { get; set; }
        public string Notification { get; set; }
    }

    public class DialogWindowMessage
    {
        public Type UserControlType { get; set; }
        /// <summary>
        /// AdminConfigurationViewModel sends this message without setting it, which leaves this
        /// property null.
        /// </summary>
        public DialogTimeoutMessage DialogTimeout { get; set; }
        public string Notification { get; set; }
    }

    public class AdministrativeMenuMessage
    {
        /// <summary>
        /// AdminConfigurationViewModel sends this message with AdminMainMenuControl to return to
        /// the admin main menu.
        /// </summary>
        public Type UserControlType { get; set; }
        public string Notification { get; set; }
    }

    public class SwitchCurrentContentViewMessage
    {
        public Type UserControlType { get; set; }
        public string Notification { get; set; }
    }

    public class SwitchViewMessage
    {
        public Type UserControlType { get; set; }
        public string Notification { get; set; }
    }

    public class OperatorMenuMessage
    {
        public string Notification { get; set; }
    }

    public class OutOfServiceMessage
    {
        public string Notification { get; set; }
    }

    public class ShoppingCartCancelledMessage
    {
        public string Notification { get; set; }
    }

    /// <summary>
    /// Has no members: receiving it is the whole signal.
    /// </summary>
    public class ChangeLanguageMessage
    {
    }

    public class HeaderVisible
    {
        /// <summary>
        /// The four visibility messages share one shape: the flag to apply and a Notification tag.
        /// </summary>
        public bool Visible { get; set; }
        public string Notification { get; set; }
    }

    public class WelcomeTextVisible
    {
        public bool Visible { get; set; }
        public string Notification { get; set; }
    }

    public class HotButtonsVisible
    {
        public bool Visible { get; set; }
        public string Notification { get; set; }
    }

    public class HorizontalMenuVisible
    {
        public bool Visible { get; set; }
        public string Notification { get; set; }
    }

    public class WelcomeSectionMessage
    {
        /// <summary>
        /// Carries two header strings, top and bottom; unlike most of the others, this message has
        /// no Notification.
        /// </summary>
        public string HeaderOnTheTop { get; set; }
        public string HeaderOnTheBottom { get; set; }
    }
}
