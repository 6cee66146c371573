/*
 * Shows a modal message dialog and returns the button that closed it. Every public Show and
 * ShowPrompt overload forwards to DoShow. DoShow fills in the text, icon and visible buttons,
 * seeds a starting result, picks a default button, shows the window through DialogHelper and then
 * reads the result back. The click handlers set the result and close the window; if it closes any
 * other way, the seeded result stands. While shared storage is updating, the Yes, OK and No
 * buttons are disabled, and they are enabled again when the update completes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
  public partial class MessageWindow
  {
    /// <summary>
    /// Set on every key press to whether that key was Space. OnKeyUp acts only when the matching
    /// press was seen by this window.
    /// </summary>
    bool space;
    /// <summary>
    /// Value returned to the caller. DoShow seeds it for each button set, and the click handlers
    /// overwrite it.
    /// </summary>
    MessageBoxResult result;

    public MessageWindow()
    {
      InitializeComponent();
      // Focus moves to the message box on load with nothing selected. GotKeyboardFocus clears any
      // selection each time focus returns, so the text is never shown highlighted.
      Loaded += (o, e) =>
      {
        MessageTextBox.Focus();
        MessageTextBox.SelectionLength = 0;
      };
      MessageTextBox.GotKeyboardFocus += (o, e) => MessageTextBox.SelectionLength = 0;
      // Both storage handlers go through Dispatcher.Invoke so the button changes run on the
      // window's thread. Only Yes, OK and No are toggled; Cancel stays usable during an update.
      Storage.Instance.Updating.AddHandler(this, (o, e) => Dispatcher.Invoke(new Action(SetDisabled)));
      Storage.Instance.Updated.AddHandler(this, new EventHandler<StorageChangeEventArgs>(PrepareCanExecute));
    }

    MessageBoxResult Result()
    {
      return result;
    }

    void Result(MessageBoxResult value)
    {
      result = value;
    }

    public static MessageBoxResult Show(string message)
    {
      return Show(message, MessageIconType.Info, null, MessageBoxButton.OK);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType)
    {
      return Show(message, iconType, null, MessageBoxButton.OK);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType, string additionalInfo)
    {
      return Show(message, iconType, additionalInfo, MessageBoxButton.OK);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType, MessageBoxButton buttons)
    {
      return Show(message, iconType, null, buttons);
    }

    /// <summary>
    /// Passes empty strings for all button captions, which DoShow treats as keeping the captions
    /// from the XAML.
    /// </summary>
    public static MessageBoxResult Show(string message, MessageIconType iconType, string additionalInfo, MessageBoxButton buttons, int defaultButtonIndex)
    {
      bool dontShowAgain;
      return DoShow(message, iconType, additionalInfo, buttons, false, out dontShowAgain, string.Empty, string.Empty, string.Empty, string.Empty, defaultButtonIndex);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType, string additionalInfo, MessageBoxButton buttons)
    {
      bool dontShowAgain;

      return DoShow(message, iconType, additionalInfo, buttons, false, out dontShowAgain);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType, string additionalInfo,
      MessageBoxButton buttons, string btnOkContent, string btnCancelContent, string btnYesContent, string btnNoContent, int defaultButtonIndex = -1)
    {
      bool dontShowAgain;
      return DoShow(message, iconType, additionalInfo, buttons, false, out dontShowAgain, btnOkContent,
        btnCancelContent, btnYesContent, btnNoContent, defaultButtonIndex);
    }

    /// <summary>
    /// The overloads with an out flag show the checkbox. The flag comes back true only if the box
    /// was ticked and the dialog did not end in Cancel.
    /// </summary>
    public static MessageBoxResult Show(string message, string additionalInfo, out bool dontShowAgain)
    {

      return DoShow(message, MessageIconType.Info, additionalInfo, MessageBoxButton.OK, true, out dontShowAgain);
    }

    public static MessageBoxResult Show(string message, MessageIconType iconType, string additionalInfo, out bool dontShowAgain)
    {

      return DoShow(message, iconType, additionalInfo, MessageBoxButton.OK, true, out dontShowAgain);
    }

    /// <summary>
    /// Returns true only for Yes. Clicking No, or closing the window without a button, gives the
    /// seeded No result and so false.
    /// </summary>
    public static bool ShowPromptYesNo(string message)
    {
      return Show(message, MessageIconType.Question, null, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
    }

    public static bool ShowPromptYesNo(string message, string additionalInfo)
    {
      return Show(message, MessageIconType.Question, additionalInfo, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
    }

    public static bool ShowPromptYesNo(string message, string additionalInfo, out bool dontAskAgain)
    {
      return DoShow(message, MessageIconType.Question, additionalInfo, MessageBoxButton.YesNo, true, out dontAskAgain) == MessageBoxResult.Yes;
    }

    public static MessageBoxResult ShowPromptYesNoCancel(string message)
    {
      return Show(message, MessageIconType.Question, null, MessageBoxButton.YesNoCancel);
    }

    public static MessageBoxResult ShowPromptYesNoCancel(string message, string additionalInfo)
    {
      return Show(message, MessageIconType.Question, additionalInfo, MessageBoxButton.YesNoCancel);
    }

    public static MessageBoxResult ShowPromptYesNoCancel(string message, string additionalInfo, out bool dontAskAgain,
      string btnCancelContent, string btnYesContent, string btnNoContent)
    {
      // Passes an empty OK caption because OK is hidden for the YesNoCancel button set.
      return DoShow(message, MessageIconType.Question, additionalInfo, MessageBoxButton.YesNoCancel, true, out dontAskAgain, string.Empty, btnCancelContent, btnYesContent, btnNoContent);
    }

    public static MessageBoxResult ShowPromptYesNoCancel(string message, string additionalInfo,
      string btnCancelContent, string btnYesContent, string btnNoContent)
    {
      bool dontAskAgain;
      return DoShow(message, MessageIconType.Question, additionalInfo, MessageBoxButton.YesNoCancel, false, out dontAskAgain, string.Empty, btnCancelContent, btnYesContent, btnNoContent);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);
      space = e.Key == Key.Space;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      // Raises Click on the first visible IsDefault button in the panel, so releasing Space
      // confirms the default choice.
      if (space && !e.Handled && e.Key == Key.Space)
      {
        foreach (var ctrl in ButtonPanel.Children)
        {
          var btn = ctrl as System.Windows.Controls.Button;
          if (btn != null && btn.IsDefault && btn.Visibility == Visibility.Visible)
          {
            btn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            e.Handled = true;

            break;
          }
        }
      }

      // Cleared after every key release, so a later release without a fresh press does nothing.
      space = false;
      base.OnKeyUp(e);
    }

    /// <summary>
    /// Builds one dialog and shows it synchronously, returning its result. Empty caption strings
    /// keep the XAML button text. defaultButtonIndex indexes the list from GetButtons, and a
    /// negative value falls to its first entry.
    /// </summary>
    static MessageBoxResult DoShow(string message, MessageIconType iconType, string additionalInfo, MessageBoxButton buttons, bool showDontShowAgainCheckbox, out bool dontShowAgain, string btnOkContent = "", string btnCancelContent = "", string btnYesContent = "", string btnNoContent = "", int defaultButtonIndex = -1)
    {
      var window = new MessageWindow();
      window.MessageTextBox.Text = message;
      // A null or empty additional info collapses the box. CopyExecuted checks that visibility to
      // decide whether to copy the box's text.
      if (string.IsNullOrEmpty(additionalInfo))
        window.AdditionalInfoTextBox.Visibility = Visibility.Collapsed;
      else
        window.AdditionalInfoTextBox.Text = additionalInfo;

      window.IconImage.Source = IconTypeToImageSource(iconType);

      switch (buttons)
      {
        case MessageBoxButton.OKCancel:
          window.OkButton.Visibility = Visibility.Visible;
          if (!string.IsNullOrEmpty(btnOkContent))
          {
            window.OkButton.Content = btnOkContent;
          }
          window.CancelButton.Visibility = Visibility.Visible;
          if (!string.IsNullOrEmpty(btnCancelContent))
          {
            window.CancelButton.Content = btnCancelContent;
          }
          window.CancelButton.IsCancel = true;
          // The seeded result is what the caller gets if the window closes without a button click:
          // Cancel here and for YesNoCancel, No for YesNo, and OK for the default case.
          window.Result(MessageBoxResult.Cancel);
          break;
        case MessageBoxButton.YesNo:
          window.YesButton.Visibility = Visibility.Visible;
          window.NoButton.Visibility = Visibility.Visible;
          window.NoButton.IsCancel = true;
          window.Result(MessageBoxResult.No);
          break;
        case MessageBoxButton.YesNoCancel:
          window.YesButton.Visibility = Visibility.Visible;
          if (!string.IsNullOrEmpty(btnYesContent)) 
          {
            window.YesButton.Content = btnYesContent;
          }
          window.NoButton.Visibility = Visibility.Visible;
          if (!string.IsNullOrEmpty(btnNoContent)) 
          {
            window.NoButton.Content = btnNoContent;
          }
          // When no default is chosen, YesNoCancel makes entry 1 of the GetButtons list the
          // default.
          if (defaultButtonIndex < 0)
          {
            defaultButtonIndex = 1;
          }
          window.CancelButton.Visibility = Visibility.Visible;
          window.CancelButton.IsCancel = true;
          if (!string.IsNullOrEmpty(btnCancelContent)) 
          {
            window.CancelButton.Content = btnCancelContent;
          }
          window.Result(MessageBoxResult.Cancel);
          break;
        // Any other button value, including OK, shows only OK and makes it both the default and
        // the cancel button, so Enter and Escape each return OK. The checkbox caption is set only
        // in this branch.
        default:
          window.OkButton.Visibility = Visibility.Visible;
          window.OkButton.IsCancel = true;
          window.OkButton.IsDefault = true;
          window.Result(MessageBoxResult.OK);
          window.DontShowAgainCheckBox.Content = "Do not show this message again";
          break;
      }

      if (showDontShowAgainCheckbox)
        window.DontShowAgainCheckBox.Visibility = Visibility.Visible;

      // Example: YesNoCancel with three listed buttons and an index of -1 arrives here as 1, so
      // buttonList[1] becomes the default. An index of 5 is out of range and no button changes. An
      // index of -1 in the other cases is clamped to 0, the first entry.
      var buttonList = window.GetButtons();
      if (buttonList.Count > 0 && defaultButtonIndex < buttonList.Count)
      {
        defaultButtonIndex = Math.Max(0, defaultButtonIndex);
        buttonList[defaultButtonIndex].IsDefault = true;
      }

      // Returns only after the window has closed; the result is then read from the window.
      DialogHelper.ShowDialog(window, false);

      // A Cancel result discards the checkbox state, so cancelling never records the choice.
      if (showDontShowAgainCheckbox && window.Result() != MessageBoxResult.Cancel)
        dontShowAgain = window.DontShowAgainCheckBox.IsChecked == true;
      else
        dontShowAgain = false;

      return window.Result();
    }

    /// <summary>
    /// Maps an icon type to a shared image. An unknown value gives null, which leaves the icon
    /// empty.
    /// </summary>
    static ImageSource IconTypeToImageSource(MessageIconType iconType)
    {
      switch (iconType)
      {
        case MessageIconType.Info:
          return Images.Info;
        case MessageIconType.Question:
          return Images.Question;
        case MessageIconType.Warning:
          return Images.Warning;
        case MessageIconType.Error:
          return Images.Error;
        case MessageIconType.ConnectionError:
          return Images.ConnectionError;
        case MessageIconType.ConnectionRestricted:
          return Images.ConnectionRestricted;
        case MessageIconType.ConnectionInformation:
          return Images.ConnectionInformation;
        default:
          return null;
      }
    }

    /// <summary>
    /// Handles Storage.Updated by enabling again the buttons that SetDisabled turned off when the
    /// update started.
    /// </summary>
    void PrepareCanExecute(object sender, StorageChangeEventArgs e)
    {
      Dispatcher.Invoke(new Action(SetEnabled));
    }

    void SetEnabled()
    {
      YesButton.IsEnabled = true;
      OkButton.IsEnabled = true;
      NoButton.IsEnabled = true;
    }

    void SetDisabled()
    {
      YesButton.IsEnabled = false;
      OkButton.IsEnabled = false;
      NoButton.IsEnabled = false;
    }

    /// <summary>
    /// Each click handler stores its result before calling Close, so DoShow can read it after the
    /// dialog returns.
    /// </summary>
    void btOk_Click(object sender, RoutedEventArgs e)
    {
      Result(MessageBoxResult.OK);
      Close();
    }

    void btYes_Click(object sender, RoutedEventArgs e)
    {
      Result(MessageBoxResult.Yes);
      Close();
    }

    void btNo_Click(object sender, RoutedEventArgs e)
    {
      Result(MessageBoxResult.No);
      Close();
    }

    void btCancel_Click(object sender, RoutedEventArgs e)
    {
      Result(MessageBoxResult.Cancel);
      Close();
    }

    /// <summary>
    /// When the sending text box has a selection, only that text is copied. Otherwise a plain-text
    /// snapshot of the dialog goes to the clipboard, framed by 32-dash lines. It holds the title,
    /// the message, the additional info if shown, and the visible button captions with underscores
    /// removed, so "_Yes" becomes "Yes".
    /// </summary>
    void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      var textbox = sender as System.Windows.Controls.TextBox;
      if (textbox != null && !string.IsNullOrEmpty(textbox.SelectedText))
      {
        ClipboardService.SetText(textbox.SelectedText, true);
      }
      else
      {
        var builder = new System.Text.StringBuilder();
        var lineSep = new string('-', 32);

        builder.AppendLine(lineSep);
        builder.AppendLine(Title);
        builder.AppendLine(lineSep);
        builder.AppendLine(MessageTextBox.Text);
        builder.AppendLine(lineSep);

        if (AdditionalInfoTextBox.Visibility == Visibility.Visible)
        {
          builder.AppendLine(AdditionalInfoTextBox.Text);
          builder.AppendLine(lineSep);
        }

        foreach (var button in GetButtons())
        {
          builder.Append(button.Content.ToString().Replace("_", string.Empty));
          builder.Append(' ');
        }

        builder.AppendLine();
        builder.AppendLine(lineSep);

        ClipboardService.SetText(builder.ToString());
      }

      // Marked as handled so the routed copy command goes no further.
      e.Handled = true;
    }

    /// <summary>
    /// Collects the visible buttons by walking the panel's visual children from the last down to
    /// the second. The list therefore runs opposite to panel order. DoShow indexes into this list
    /// and CopyExecuted prints from it.
    /// </summary>
    IList<System.Windows.Controls.Button> GetButtons()
    {
      var buttons = new List<System.Windows.Controls.Button>();
      for (var i = VisualTreeHelper.GetChildrenCount(ButtonPanel) - 1; i > 0; i--)
      {
        var button = VisualTreeHelper.GetChild(ButtonPanel, i) as System.Windows.Controls.Button;
        if (button != null && button.Visibility == Visibility.Visible)
        {
          buttons.Add(button);
        }
      }
      return buttons;
    }
  }
}
