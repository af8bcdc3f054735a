/*
 * Carries an error text that is posted as an Error entry into a TFlex document's diagnostics list.
 * The static overload and the extension method wrap any exception's full ToString text, including
 * its stack trace, and post it to the active document. If no document is active, nothing is
 * posted.
 */
using System;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration
{
    class DiagnosticMessageException : Exception
    {
        public DiagnosticMessageException(string message) : base(message)
        {

        }

        /// <summary>
        /// Writes to the given document even when it is not the active one.
        /// </summary>
        public void ShowMessage(TFlex.Model.Document document)
        {
            document.Diagnostics.Add(new TFlex.Model.DiagnosticsMessage(TFlex.Model.DiagnosticsMessageType.Error, Message));
        }

        public void ShowMessage()
        {
            TFlex.Application.ActiveDocument?.Diagnostics?.Add(new TFlex.Model.DiagnosticsMessage(TFlex.Model.DiagnosticsMessageType.Error, Message));
        }

        public static void ShowMessage(Exception ex)
        {
            new DiagnosticMessageException(ex.ToString()).ShowMessage();
        }
    }

    static class ExceptionExtensions
    {
        /// <summary>
        /// Shows any exception in the active document's diagnostics, as the static overload does.
        /// </summary>
        public static void ShowMessage(this Exception ex)
        {
            DiagnosticMessageException.ShowMessage(ex);
        }
    }
}
