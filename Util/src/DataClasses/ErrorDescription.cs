namespace Util.DataClasses
{
    //Sätt ErrorMessages INTE i panelen utan first i denna klass i stället. Gäller iaf ev warnings!
    //Sätt i panelen endast saker som assignerats i panelen.
    public class ErrorDescription
    {
        /// <summary>
        /// Adds a "Varning: " or "Fel: " prefix unless the text already starts with it, ignoring
        /// case.
        /// </summary>
        public ErrorDescription(string sourcePropertyName, ErrorSeverity severity, string text)
        {
            SourcePropertyName = sourcePropertyName;
            Severity = severity;

            const string prefix = "Varning: ";
            const string prefixE = "Fel: ";

            switch (severity)
            {
                case ErrorSeverity.Warning:
                    if (text.Length < prefix.Length ||
                        string.Compare(text.Substring(0, prefix.Length), prefix, true) != 0)
                        text = text.Insert(0, prefix);
                    break;

                case ErrorSeverity.Error:
                    if (text.Length < prefixE.Length ||
                        string.Compare(text.Substring(0, prefixE.Length), prefixE, true) != 0)
                        text = text.Insert(0, prefixE);
                    break;
            } //case

            Text = text;
        }

        public enum ErrorSeverity
        {
            Warning = 0,
            Error
        }

        public string SourcePropertyName { get; set; }  //in panel message windows, eventually double clicking
        public ErrorSeverity Severity { get; set; } //the message will result in blocking or not allowing closing the message window
        public string Text { get; set; }  //the error message
    }
}
