/*
 * Runs an on-screen kiosk keyboard. It holds the text being typed (UserEntry), a caret index, and
 * which key panel is visible: letters, a digit pad, symbols, or a digit row over the letters. It
 * reports edits to the target text box by sending a KeyboardWindowMessage through the default
 * WeakReferenceMessenger. The loaded command registers this model for that same message type and
 * announces the starting text. Because of that registration, every message it sends also comes
 * back to KeyboardMessage, which copies NextIndex into CurrentIndexOfCaret; this round trip is how
 * the caret moves after each key. Typing "@" starts a domain suggestion that later letters narrow
 * and that a tapped suggestion puts in place of the typed domain.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.Messaging.Messages;


namespace Ui.Kiosk
{
    /// <summary>
    /// Bound by the keyboard view. Its commands are tied to keys and view events, and its
    /// Visibility properties switch the key panels on and off.
    /// </summary>
    public class KeyboardViewModel : ObservableObject
    {
        /// <summary>
        /// Sends a closing message with every field emptied (see Return).
        /// </summary>
        public ICommand ReturnWelcome { get; set; }
        public ICommand OpenABCCommand { get; set; }
        public ICommand ViewLoadedCommand { get; set; }
        public ICommand ViewUnloadedCommand { get; set; }
        public ICommand OpenNumberKeyboardCommand { get; set; }

        public ICommand OpenSymbolsKeyboardCommand { get; set; }
        public ICommand CapitalLetterCommand { get; set; }
        public ICommand LowerCaseLetterCommand { get; set; }
        public ICommand EmailAddressToChooseCommand { get; set; }
        public ICommand OpenDefaultNumberKeyboardCommand { get; set; }
        public ICommand LetterButtonCommand { get; set; }
        public ICommand NumberButtonCommand { get; set; }
        public ICommand SymbolButtonCommand { get; set; }
        /// <summary>
        /// Moves the caret one place left. The text is not changed.
        /// </summary>
        public ICommand isMoveLeftCommand { get; set; }
        /// <summary>
        /// Moves the caret one place right. The text is not changed.
        /// </summary>
        public ICommand isMoveRightCommand { get; set; }
        public ICommand DeleteLastCommand { get; set; }

        private Visibility defaultKeyboardVisibility;
        /// <summary>
        /// Raises PropertyChanged with a literal name, so renaming the property also needs the
        /// string changed. The same pattern holds for every notifying property below.
        /// </summary>
        public Visibility DefaultKeyboardVisibility
        {
            get { return defaultKeyboardVisibility; }
            set { defaultKeyboardVisibility = value; OnPropertyChanged("DefaultKeyboardVisibility"); }
        }
        private Visibility numberKeyboardVisibility;
        public Visibility NumberKeyboardVisibility
        {
            get { return numberKeyboardVisibility; }
            set { numberKeyboardVisibility = value; OnPropertyChanged("NumberKeyboardVisibility"); }
        }
        private Visibility symbolKeyboardVisibility;
        public Visibility SymbolKeyboardVisibility
        {
            get { return symbolKeyboardVisibility; }
            set { symbolKeyboardVisibility = value; OnPropertyChanged("SymbolKeyboardVisibility"); }
        }
        private Visibility fillingEmailAdressVisibility;
        /// <summary>
        /// Shows the suggested e-mail domain. SymbolButtonClicked turns it on when "@" is typed;
        /// DeleteLast and Unloaded hide it.
        /// </summary>
        public Visibility FillingEmailAdressVisibility
        {
            get { return fillingEmailAdressVisibility; }
            set { fillingEmailAdressVisibility = value; OnPropertyChanged("FillingEmailAdressVisibility"); }
        }
        /// <summary>
        /// The constructor shows this button and hides the keep-capital one. No other method here
        /// changes either of them.
        /// </summary>
        private Visibility makeCapitalButtonVisibility;
        public Visibility MakeCapitalButtonVisibility
        {
            get { return makeCapitalButtonVisibility; }
            set { makeCapitalButtonVisibility = value; OnPropertyChanged("MakeCapitalButtonVisibility"); }
        }
        private Visibility keepCapitalLetterButtonVisibility;
        public Visibility KeepCapitalLetterButtonVisibility
        {
            get { return keepCapitalLetterButtonVisibility; }
            set { keepCapitalLetterButtonVisibility = value; OnPropertyChanged("KeepCapitalLetterButtonVisibility"); }
        }
        private Visibility visibilityABCKeyboardButton;
        public Visibility VisibilityABCKeyboardButton
        {
            get { return visibilityABCKeyboardButton; }
            set { visibilityABCKeyboardButton = value; OnPropertyChanged("VisibilityABCKeyboardButton"); }
        }
        private Visibility numberForABCKeyboardVisibility;
        /// <summary>
        /// The digit row shown over the letter keys. OpenSymbolsKeyboard, OpenDefaultNumberKeyboard
        /// and OpenABC keep it and the symbol panel from being visible together.
        /// </summary>
        public Visibility NumberForABCKeyboardVisibility
        {
            get { return numberForABCKeyboardVisibility; }
            set { numberForABCKeyboardVisibility = value; OnPropertyChanged("NumberForABCKeyboardVisibility"); }
        }

        private string userEntry;
        /// <summary>
        /// The full text as edited here. It is sent as AllUserEntry in every outgoing message.
        /// </summary>
        public string UserEntry
        {
            get { return userEntry; }
            set { userEntry = value; OnPropertyChanged("UserEntry"); }
        }

        private string emailAddressToChoose;
        /// <summary>
        /// The suggested domain, taken from an EmailAddressTypes description.
        /// </summary>
        public string EmailAddressToChoose
        {
            get { return emailAddressToChoose; }
            set { emailAddressToChoose = value; OnPropertyChanged("EmailAddressToChoose"); }
        }
        private KeyboardWindowMessage keyboardWindowMessageForOpeningKeyboard;
        /// <summary>
        /// Must be set before the loaded command fires, because Loaded reads its AllUserEntry,
        /// InputScope, TextBoxName and MakeInitialCapital with no null check.
        /// </summary>
        public KeyboardWindowMessage KeyboardWindowMessageForOpeningKeyboard
        {
            get { return keyboardWindowMessageForOpeningKeyboard; }
            set { keyboardWindowMessageForOpeningKeyboard = value; OnPropertyChanged("KeyboardWindowMessageForOpeningKeyboard"); }
        }
        public int MyProperty { get; set; }
        /// <summary>
        /// The insertion point. KeyboardMessage sets it from each incoming NextIndex, and the key
        /// handlers sometimes change it directly.
        /// </summary>
        public int CurrentIndexOfCaret { get; set; }
        /// <summary>
        /// The entry length from the last incoming message. DeleteLast compares the caret with it
        /// to tell a delete at the end from a delete in the middle.
        /// </summary>
        public int CurrentEntryLength { get; set; }
        public bool isMoveLeftClicked { get; set; }
        public bool isMoveRightClicked { get; set; }
        /// <summary>
        /// Lets later letters narrow the domain suggestion. It is set by typing "@" and cleared by
        /// DeleteLast once no "@" remains, and by Unloaded.
        /// </summary>
        public bool isSuggestEmailOn { get; set; }
        /// <summary>
        /// Set when a suggested domain is tapped and cleared by the next LetterButtonClicked, which
        /// then inserts the suggestion.
        /// </summary>
        public bool isSuggestedEmailClicked { get; set; }
        /// <summary>
        /// False from the constructor. When true, the first digit in NumberButton moves the caret
        /// one place past the old index, and DeleteLast uses its first branch for a one-character
        /// entry.
        /// </summary>
        public bool isEmptyTextboxAsDefault { get; set; }
        public string TextBoxName { get; set; }
        /// <summary>
        /// Compared as exact strings with "Default", "EmailSmtpAddress", "Password" and
        /// "TelephoneNumber". ShowKeyboard shows the digit pad for any other value.
        /// </summary>
        public string InputScope { get; set; }
        /// <summary>
        /// The asterisk mask for Password scope. Handlers clear it and then add one "*" per
        /// character of the new entry.
        /// </summary>
        public string HideEntryForPasswords { get; set; }
        public Grid InnerGrid { get; set; }
        public bool isProductSearchOne { get; set; }

        /// <summary>
        /// The text after the first "@", set by EmailExtension. It is the prefix used to narrow
        /// suggestions and the number of characters removed when a suggestion is accepted.
        /// </summary>
        private string CheckEmailUserEnter = string.Empty;

        public KeyboardViewModel()
        {

            ReturnWelcome = new RelayCommand(Return);
            OpenABCCommand = new RelayCommand(OpenABC);
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            OpenNumberKeyboardCommand = new RelayCommand(OpenNumberKeyboard);
            OpenSymbolsKeyboardCommand = new RelayCommand(OpenSymbolsKeyboard);
            LetterButtonCommand = new RelayCommand<string>(LetterButtonClicked);
            SymbolButtonCommand = new RelayCommand<string>(SymbolButtonClicked);
            isMoveLeftCommand = new RelayCommand(isMoveLeft);
            isMoveRightCommand = new RelayCommand(isMoveRight);
            DeleteLastCommand = new RelayCommand(DeleteLast);
            NumberButtonCommand = new RelayCommand<string>(NumberButton);
            EmailAddressToChooseCommand = new RelayCommand<string>(EmailAddressToChooseClicked);
            OpenDefaultNumberKeyboardCommand = new RelayCommand(OpenDefaultNumberKeyboard);


            // The capital-letter buttons start in lower-case mode.
            MakeCapitalButtonVisibility = Visibility.Visible;
            KeepCapitalLetterButtonVisibility = Visibility.Hidden;

            MakeCapitalButtonVisibility = Visibility.Visible;
            KeepCapitalLetterButtonVisibility = Visibility.Hidden;
            FillingEmailAdressVisibility = Visibility.Hidden;
            VisibilityABCKeyboardButton = Visibility.Visible;
            NumberForABCKeyboardVisibility = Visibility.Hidden;
            // InputScope is still null here, so ShowKeyboard takes its else branch and the digit
            // pad shows until a message brings a real scope.
            ShowKeyboard(InputScope);
            isEmptyTextboxAsDefault = false;
            isProductSearchOne = false;


        }
        /// <summary>
        /// Starts the session. It subscribes to keyboard messages and tells the target box the
        /// starting text and caret.
        /// </summary>
        private void Loaded()
        {

            // Registering the same recipient twice for one message type makes the messenger throw,
            // so unregistering first lets Loaded run again without that exception.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });

            HideEntryForPasswords = string.Empty;

            // A null or empty opening entry is turned into "".
            string AllEntryWithPointValue = string.IsNullOrEmpty(KeyboardWindowMessageForOpeningKeyboard.AllUserEntry) ? "" : KeyboardWindowMessageForOpeningKeyboard.AllUserEntry;
            // With existing text the caret starts at its end. For example "abc" sends EntryLength,
            // CurrentIndex and NextIndex of 3, and the echo sets CurrentIndexOfCaret to 3.
            if (!string.IsNullOrEmpty(AllEntryWithPointValue))
            {
                UserEntry = AllEntryWithPointValue;
                WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                {
                    AllUserEntry = AllEntryWithPointValue,
                    InputScope = KeyboardWindowMessageForOpeningKeyboard.InputScope,
                    TextBoxName = KeyboardWindowMessageForOpeningKeyboard.TextBoxName,
                    isKeyboardOpen = true,
                    LetterEntry = "",
                    isMoveLeft = false,
                    isMoveRight = false,
                    isDeleteLastLetter = false,
                    EntryLength = AllEntryWithPointValue.Length,
                    CurrentIndex = AllEntryWithPointValue.Length,
                    NextIndex = AllEntryWithPointValue.Length,
                    MakeInitialCapital = KeyboardWindowMessageForOpeningKeyboard.MakeInitialCapital

                });
            }
            else if (string.IsNullOrEmpty(AllEntryWithPointValue))
            {
                // An empty entry starts with the caret and the length at 0.
                UserEntry = "";
                WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                {
                    AllUserEntry = AllEntryWithPointValue,
                    InputScope = KeyboardWindowMessageForOpeningKeyboard.InputScope,
                    TextBoxName = KeyboardWindowMessageForOpeningKeyboard.TextBoxName,
                    isKeyboardOpen = true,
                    LetterEntry = "",
                    isMoveLeft = false,
                    isMoveRight = false,
                    isDeleteLastLetter = false,
                    EntryLength = 0,
                    CurrentIndex = 0,
                    NextIndex = 0,
                    MakeInitialCapital = KeyboardWindowMessageForOpeningKeyboard.MakeInitialCapital

                });
            }

        }
        /// <summary>
        /// Stops listening, so a hidden keyboard ignores messages. It also clears the suggestion
        /// state and the entry; the caret index is left as it is.
        /// </summary>
        private void Unloaded()
        {

            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            isSuggestEmailOn = false;
            isSuggestedEmailClicked = false;
            UserEntry = string.Empty;
            FillingEmailAdressVisibility = Visibility.Hidden;

        }
        /// <summary>
        /// Runs for every received message, including this model's own sends. It takes the new
        /// caret, length, move flags, target box and scope, then picks the panel for that scope.
        /// </summary>
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            CurrentIndexOfCaret = m.NextIndex;
            CurrentEntryLength = m.EntryLength;
            isMoveLeftClicked = m.isMoveLeft;
            isMoveRightClicked = m.isMoveRight;
            TextBoxName = m.TextBoxName;
            InputScope = m.InputScope;
            ShowKeyboard(InputScope);
        }
        /// <summary>
        /// Letters for "Default" and "EmailSmtpAddress". The digit pad for any other value,
        /// including null or empty.
        /// </summary>
        private void ShowKeyboard(string InputScope)
        {

            if (InputScope == "Default" || InputScope == "EmailSmtpAddress")
            {
                OpenABC();
            }
            else
            {
                OpenNumberKeyboard();
            }
        }

        /// <summary>
        /// The email argument is not used as typed: the flag makes LetterButtonClicked put
        /// EmailAddressToChoose in its place.
        /// </summary>
        private void EmailAddressToChooseClicked(string email)
        {
            isSuggestedEmailClicked = true;
            LetterButtonClicked(email);


        }
        /// <summary>
        /// Types one digit. It replaces a lone "0" or an empty entry, reformats telephone numbers
        /// and masks passwords.
        /// </summary>
        private void NumberButton(string number)
        {
            // The mask is rebuilt from scratch below.
            HideEntryForPasswords = string.Empty;
            // In Password scope a seventh digit is ignored and nothing is sent. Any length of 5 or
            // less still adds one, so the cap is 6.
            if (InputScope == "Password" && UserEntry.Length > 5)
            {

            }
            else if (UserEntry == "0" && UserEntry.Length == 1 || UserEntry == "" && UserEntry.Length == 0)
            {
                UserEntry = number;
                if (InputScope == "Password")
                {
                    for (int i = 0; i < UserEntry.Length; i++)
                    {
                        HideEntryForPasswords += "*";
                    }
                }
                // The two sends differ only in NextIndex. With the flag the caret moves one past
                // the old index; without it NextIndex equals CurrentIndex, so the caret does not
                // move.
                if (isEmptyTextboxAsDefault)
                {
                    WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                    {
                        AllUserEntry = UserEntry,
                        InputScope = InputScope,
                        TextBoxName = TextBoxName,
                        isKeyboardOpen = true,
                        LetterEntry = number,
                        isMoveLeft = false,
                        isMoveRight = false,
                        isDeleteLastLetter = false,
                        EntryLength = UserEntry.Length,
                        HideEntryForPasswords = HideEntryForPasswords,
                        CurrentIndex = CurrentIndexOfCaret,
                        NextIndex = CurrentIndexOfCaret + 1
                    });
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                    {
                        AllUserEntry = UserEntry,
                        InputScope = InputScope,
                        TextBoxName = TextBoxName,
                        isKeyboardOpen = true,
                        LetterEntry = number,
                        isMoveLeft = false,
                        isMoveRight = false,
                        isDeleteLastLetter = false,
                        EntryLength = UserEntry.Length,
                        HideEntryForPasswords = HideEntryForPasswords,
                        CurrentIndex = CurrentIndexOfCaret,
                        NextIndex = CurrentIndexOfCaret
                    });
                }
            }
            else
            {
                // Inserts at a caret inside the text and appends when the caret is at or past the
                // end, or negative.
                if (CurrentIndexOfCaret >= 0 && CurrentIndexOfCaret < UserEntry.Length)
                    UserEntry = UserEntry.Insert(CurrentIndexOfCaret, number);
                else
                    UserEntry += number;
                // Strips every non-digit, then puts the punctuation back by digit count. Inserts
                // go from the highest index down, so earlier inserts do not shift later positions.
                // For example "1234567" becomes "123456-7", then "123)456-7", then "(123)456-7".
                if (InputScope == "TelephoneNumber")
                {
                    UserEntry = Regex.Replace(UserEntry, "[^\\d]", "");
                    StringBuilder str = new StringBuilder(UserEntry);

                    if (UserEntry.Length > 6)
                    {
                        str.Insert(6, '-');
                        str.Insert(3, ')');
                        str.Insert(0, '(');
                        // The caret makes up for punctuation added this keystroke. Typing "7" at
                        // caret 8 in "(123)456" gives caret 9, and NextIndex 10 is the end of
                        // "(123)456-7". A fourth digit after "123" moves the caret from 3 to 5, so
                        // NextIndex is 6, the end of "(123)4".
                        if (UserEntry.Length == 7)
                            CurrentIndexOfCaret += 1;
                    }
                    else if (UserEntry.Length > 3)
                    {
                        str.Insert(3, ')');
                        str.Insert(0, '(');
                        if (UserEntry.Length == 4)
                            CurrentIndexOfCaret += 2;
                    }


                    UserEntry = str.ToString();
                }
                // One asterisk per character. The mask was cleared at the start of the method, so
                // it matches the entry length.
                if (InputScope == "Password")
                {
                    for (int i = 0; i < UserEntry.Length; i++)
                    {
                        HideEntryForPasswords += "*";
                    }
                }
                // NextIndex moves the caret one past the inserted digit once the message echoes
                // back.
                WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                {
                    AllUserEntry = UserEntry,
                    InputScope = InputScope,
                    TextBoxName = TextBoxName,
                    isKeyboardOpen = true,
                    LetterEntry = number,
                    isMoveLeft = false,
                    isMoveRight = false,
                    isDeleteLastLetter = false,
                    EntryLength = UserEntry.Length,
                    HideEntryForPasswords = HideEntryForPasswords,
                    CurrentIndex = CurrentIndexOfCaret,
                    NextIndex = CurrentIndexOfCaret + 1
                });
            }
        }
        /// <summary>
        /// Deletes the character before the caret, undoing telephone punctuation and updating the
        /// password mask and e-mail suggestion state.
        /// </summary>
        private void DeleteLast()
        {
            HideEntryForPasswords = string.Empty;

            // Nothing happens when the last known length is 0, when the text is "0", or when the
            // caret is at the start.
            if (CurrentEntryLength > 0 && UserEntry != "0" && CurrentIndexOfCaret > 0)
            {

                // A caret at the end drops the last character; otherwise the character just before
                // the caret is removed further down.
                if (CurrentIndexOfCaret == CurrentEntryLength)
                {
                    UserEntry = UserEntry.Substring(0, UserEntry.Length - 1);
                    // The three branches below handle a one-character entry becoming empty. The
                    // text is now empty, so NextIndex takes its first alternative: 0 in the first
                    // two branches, and 1 (the unchanged caret) in the third.
                    if (isEmptyTextboxAsDefault && CurrentIndexOfCaret == 1 && CurrentEntryLength == 1)
                    {

                        WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                        {
                            AllUserEntry = UserEntry,
                            InputScope = InputScope,
                            TextBoxName = TextBoxName,
                            isKeyboardOpen = true,
                            isDeleteLetters = false,
                            isDeleteLastLetter = true,
                            EntryLength = UserEntry.Length,
                            CurrentIndex = CurrentIndexOfCaret - 1,
                            NextIndex = UserEntry.Length <= 0 ? CurrentIndexOfCaret - 1 : CurrentIndexOfCaret != CurrentEntryLength ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret - 1

                        });
                    }
                    else if (!isEmptyTextboxAsDefault && (CurrentIndexOfCaret == 1 && CurrentEntryLength == 1) && (InputScope == "Default" || InputScope == "EmailSmtpAddress"))
                    {
                        WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                        {
                            AllUserEntry = UserEntry,
                            InputScope = InputScope,
                            TextBoxName = TextBoxName,
                            isKeyboardOpen = true,
                            isDeleteLetters = false,
                            isDeleteLastLetter = true,
                            EntryLength = UserEntry.Length,
                            CurrentIndex = CurrentIndexOfCaret - 1,
                            NextIndex = UserEntry.Length <= 0 ? CurrentIndexOfCaret - 1 : CurrentIndexOfCaret != CurrentEntryLength ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret - 1
                        });
                    }
                    else if (!isEmptyTextboxAsDefault && CurrentIndexOfCaret == 1 && CurrentEntryLength == 1)
                    {
                        WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                        {
                            AllUserEntry = UserEntry,
                            InputScope = InputScope,
                            TextBoxName = TextBoxName,
                            isKeyboardOpen = true,
                            isDeleteLetters = false,
                            isDeleteLastLetter = true,
                            EntryLength = UserEntry.Length,
                            CurrentIndex = CurrentIndexOfCaret - 1,
                            NextIndex = UserEntry.Length <= 0 ? CurrentIndexOfCaret : CurrentIndexOfCaret != CurrentEntryLength ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret - 1

                        });
                    }
                    else
                    {
                        // Removes punctuation that no longer fits. "(123)456-7" minus its last
                        // character is "(123)456-" (length 9); that becomes "123456" and then
                        // "(123)456", and the caret goes from 10 to 8. "(123)4" minus its last
                        // character is "(123)" (length 5); that becomes "123", and the caret goes
                        // from 6 to 3.
                        if (InputScope == "TelephoneNumber")
                        {
                            if (UserEntry.Length == 9)
                            {
                                UserEntry = Regex.Replace(UserEntry, "[^\\d]", "");
                                StringBuilder str = new StringBuilder(UserEntry);
                                str.Insert(3, ')');
                                str.Insert(0, '(');
                                UserEntry = str.ToString();
                                if (UserEntry.Length == 8)
                                    CurrentIndexOfCaret -= 2;
                            }
                            else if (UserEntry.Length == 5)
                            {
                                UserEntry = Regex.Replace(UserEntry, "[^\\d]", "");
                                if (UserEntry.Length == 3)
                                    CurrentIndexOfCaret -= 3;
                            }

                        }
                        if (InputScope == "Password")
                        {
                            for (int i = 0; i < UserEntry.Length; i++)
                            {
                                HideEntryForPasswords += "*";
                            }
                        }
                        // If the caret was not adjusted above, it still equals the old length, so
                        // the nested conditional steps it back by one. For example "abc" with
                        // caret 3 becomes "ab" with NextIndex 2. After a telephone adjustment the
                        // caret no longer equals the old length, so NextIndex keeps the adjusted
                        // value.
                        WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                        {
                            AllUserEntry = UserEntry,
                            InputScope = InputScope,
                            TextBoxName = TextBoxName,
                            isKeyboardOpen = true,
                            isDeleteLetters = false,
                            isDeleteLastLetter = true,
                            HideEntryForPasswords = HideEntryForPasswords,
                            EntryLength = UserEntry.Length,
                            CurrentIndex = CurrentIndexOfCaret,
                            NextIndex = UserEntry.Length <= 0 ? CurrentIndexOfCaret : CurrentIndexOfCaret != CurrentEntryLength ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret - 1
                        });
                    }
                }
                else
                {
                    // A middle delete. For example "abcd" with caret 2 becomes "acd". CurrentIndex
                    // carries the old caret 2, and NextIndex steps it back to 1.
                    UserEntry = UserEntry.Remove(CurrentIndexOfCaret - 1, 1);
                    if (InputScope == "Password")
                    {
                        HideEntryForPasswords = string.Empty;
                        for (int i = 0; i < UserEntry.Length; i++)
                        {
                            HideEntryForPasswords += "*";
                        }
                    }
                    WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                    {
                        AllUserEntry = UserEntry,
                        InputScope = InputScope,
                        TextBoxName = TextBoxName,
                        isKeyboardOpen = true,
                        isDeleteLetters = false,
                        isDeleteLastLetter = true,
                        HideEntryForPasswords = HideEntryForPasswords,
                        EntryLength = UserEntry.Length,
                        CurrentIndex = CurrentIndexOfCaret,
                        NextIndex = CurrentIndexOfCaret = CurrentIndexOfCaret - 1
                    });
                }


                // Once no "@" remains, the domain suggestion is hidden and narrowing stops.
                if (!UserEntry.Contains("@"))
                {
                    FillingEmailAdressVisibility = Visibility.Hidden;
                    isSuggestEmailOn = false;
                }
                // Updates the typed domain after the delete. With no "@" left, the old value
                // stays.
                EmailExtension();

            }
        }
        /// <summary>
        /// Moves right unless the caret is already at or past the end. The assignment inside the
        /// conditional updates the caret here before the echo confirms it.
        /// </summary>
        private void isMoveRight()
        {
            WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
            {
                AllUserEntry = UserEntry,
                InputScope = InputScope,
                TextBoxName = TextBoxName,
                isKeyboardOpen = true,
                isDeleteLetters = false,
                isDeleteLastLetter = false,
                isMoveRight = true,
                EntryLength = UserEntry.Length,
                CurrentIndex = CurrentIndexOfCaret,
                NextIndex = CurrentIndexOfCaret >= UserEntry.Length ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret + 1
            });
        }
        /// <summary>
        /// Moves left unless the caret is at 0 or the text is empty.
        /// </summary>
        private void isMoveLeft()
        {
            WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
            {
                AllUserEntry = UserEntry,
                InputScope = InputScope,
                TextBoxName = TextBoxName,
                isKeyboardOpen = true,
                isDeleteLetters = false,
                isDeleteLastLetter = false,
                isMoveLeft = true,
                EntryLength = UserEntry.Length,
                CurrentIndex = CurrentIndexOfCaret,
                NextIndex = CurrentIndexOfCaret == 0 || UserEntry.Length == 0 ? CurrentIndexOfCaret : CurrentIndexOfCaret = CurrentIndexOfCaret - 1
            });
        }

        /// <summary>
        /// Inserts a symbol at the caret, or appends it when the caret equals the length. A typed
        /// "@" starts the domain suggestion.
        /// </summary>
        private void SymbolButtonClicked(string symbol)
        {
            if (CurrentIndexOfCaret >= 0 && CurrentIndexOfCaret != UserEntry.Length)
                UserEntry = UserEntry.Insert(CurrentIndexOfCaret, symbol);
            else
                UserEntry += symbol;
            WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
            {
                AllUserEntry = UserEntry,
                InputScope = InputScope,
                TextBoxName = TextBoxName,
                isKeyboardOpen = true,
                isDeleteLetters = false,
                LetterEntry = symbol,
                isMoveLeft = false,
                isMoveRight = false,
                isDeleteLastLetter = false,
                EntryLength = UserEntry.Length,
                CurrentIndex = CurrentIndexOfCaret,
                NextIndex = CurrentIndexOfCaret + 1
            });
            // After "@" is sent, the suggestion panel shows the description of
            // EmailAddressTypes.gmail as the first choice, and narrowing is turned on.
            if (symbol == "@")
            {
                FillingEmailAdressVisibility = Visibility.Visible;
                EmailAddressToChoose = EmailAddressTypes.gmail.GetEnumDescription();
                isSuggestEmailOn = true;

            }

        }

        /// <summary>
        /// Inserts a letter, or an accepted suggested domain, at the caret and narrows the
        /// suggestion as the domain is typed.
        /// </summary>
        private void LetterButtonClicked(string letter)
        {
            // Accepting a suggestion first removes the typed domain from the end of the text. For
            // example "ab@gm" gives CheckEmailUserEnter "gm" and becomes "ab@"; the message has
            // isDeleteLetters set with CountOfDeletingLetters 2, and the caret goes to 3 so the
            // suggestion is appended below.
            if (isSuggestedEmailClicked)
            {
                EmailExtension();
                isSuggestedEmailClicked = false;
                letter = EmailAddressToChoose;
                UserEntry = UserEntry.Remove(UserEntry.Length - CheckEmailUserEnter.Length, CheckEmailUserEnter.Length);
                WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
                {
                    AllUserEntry = UserEntry,
                    InputScope = InputScope,
                    TextBoxName = TextBoxName,
                    isKeyboardOpen = true,
                    isDeleteLetters = true,
                    EntryLength = UserEntry.Length,
                    CurrentIndex = UserEntry.Length,
                    CountOfDeletingLetters = CheckEmailUserEnter.Length,
                    NextIndex = CurrentIndexOfCaret = UserEntry.Length
                });
            }

            // Inserts unless the caret equals the length, in which case it appends.
            if (CurrentIndexOfCaret >= 0 && CurrentIndexOfCaret != UserEntry.Length)
                UserEntry = UserEntry.Insert(CurrentIndexOfCaret, letter);
            else
                UserEntry += letter;

            // Updates the typed domain so that it includes the character just added.
            EmailExtension();

            // Narrows only for single-character keys, not for an inserted suggestion. Each
            // EmailAddressTypes value whose description starts with the typed domain overwrites
            // the choice, so the last match in enum order wins. An empty domain matches every
            // value, and when no value matches the previous suggestion stays.
            if (isSuggestEmailOn && letter.Length == 1)
            {
                foreach (EmailAddressTypes value in Enum.GetValues(typeof(EmailAddressTypes)))
                {
                    if (value.GetEnumDescription().Length >= CheckEmailUserEnter.Length &&
                        value.GetEnumDescription().Substring(0, CheckEmailUserEnter.Length) == CheckEmailUserEnter)
                    {
                        EmailAddressToChoose = value.GetEnumDescription();
                    }

                }
            }
            // NextIndex moves past the whole inserted text, so after a suggestion the caret lands
            // at its end.
            WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
            {
                AllUserEntry = UserEntry,
                InputScope = InputScope,
                TextBoxName = TextBoxName,
                isKeyboardOpen = true,
                isDeleteLetters = false,
                LetterEntry = letter,
                isMoveLeft = false,
                isMoveRight = false,
                isDeleteLastLetter = false,
                EntryLength = UserEntry.Length,
                CurrentIndex = CurrentIndexOfCaret,
                NextIndex = CurrentIndexOfCaret + letter.Length
            });

        }
        /// <summary>
        /// Takes everything after the first "@". For example "a@b@c" gives "b@c". When there is no
        /// "@", the field keeps its last value.
        /// </summary>
        private void EmailExtension()
        {
            if (UserEntry.Contains("@"))
            {
                int indexOfAt = UserEntry.IndexOf("@");
                CheckEmailUserEnter = UserEntry.Substring(indexOfAt + 1);

            }
        }
        /// <summary>
        /// Toggles the symbol panel. Opening it closes the digit row so the two never overlap.
        /// </summary>
        private void OpenSymbolsKeyboard()
        {
            if (SymbolKeyboardVisibility == Visibility.Visible)
            {
                SymbolKeyboardVisibility = Visibility.Hidden;
            }
            else
            {
                NumberForABCKeyboardVisibility = Visibility.Hidden;
                SymbolKeyboardVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The digit pad replaces the letters and closes the symbol panel and the digit row.
        /// </summary>
        public void OpenNumberKeyboard()
        {

            DefaultKeyboardVisibility = Visibility.Hidden;
            NumberKeyboardVisibility = Visibility.Visible;
            SymbolKeyboardVisibility = Visibility.Hidden;
            NumberForABCKeyboardVisibility = Visibility.Hidden;

        }
        /// <summary>
        /// Shows the letters and closes the digit pad, keeping whichever of the digit row or symbol
        /// panel was open. If both were visible, the first check keeps the digit row and hides the
        /// symbols, so the second check then hides the symbols as well.
        /// </summary>
        public void OpenABC()
        {
            DefaultKeyboardVisibility = Visibility.Visible;
            NumberKeyboardVisibility = Visibility.Hidden;

            if (NumberForABCKeyboardVisibility == Visibility.Visible)
            {
                NumberForABCKeyboardVisibility = Visibility.Visible;
                SymbolKeyboardVisibility = Visibility.Hidden;
            }
            else
            {
                NumberForABCKeyboardVisibility = Visibility.Hidden;
            }
            if (SymbolKeyboardVisibility == Visibility.Visible)
            {
                SymbolKeyboardVisibility = Visibility.Visible;
                NumberForABCKeyboardVisibility = Visibility.Hidden;
            }
            else
            {
                SymbolKeyboardVisibility = Visibility.Hidden;
            }


        }
        /// <summary>
        /// Toggles the digit row over the letters. Showing it closes the symbol panel.
        /// </summary>
        public void OpenDefaultNumberKeyboard()
        {
            if (NumberForABCKeyboardVisibility == Visibility.Visible)
            {
                NumberForABCKeyboardVisibility = Visibility.Hidden;
            }
            else
            {
                NumberForABCKeyboardVisibility = Visibility.Visible;
                SymbolKeyboardVisibility = Visibility.Hidden;
            }


        }
        /// <summary>
        /// Sends a message with isKeyboardOpen false and every text and index emptied. While
        /// registered, the echo also resets this model's caret to 0 and its scope to empty, which
        /// makes ShowKeyboard select the digit pad.
        /// </summary>
        private void Return()
        {
            WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
            {
                AllUserEntry = string.Empty,
                LetterEntry = string.Empty,
                isDeleteLastLetter = false,
                isDeleteLetters = false,
                isMoveLeft = false,
                isMoveRight = false,
                isKeyboardOpen = false,
                CurrentIndex = 0,
                NextIndex = 0,
                CountOfDeletingLetters = 0,
                EntryLength = 0,
                InputScope = string.Empty,
                TextBoxName = string.Empty,

            });

        }


    }
}
