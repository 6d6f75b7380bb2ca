// Stands in for SparkLibrary.NET's DialogResult: what a closed dialog returns.
namespace SparkLibrary.NET.Dialogs;

public class DialogResult
{
    /// <summary>
    /// Names that mean the same are the same value, because callers close under one name and
    /// test under another (Success/Ok closed, OK tested; OK button, POSITIVE tested).
    /// None is what Close() without a result gives: neither a confirmation nor a Cancel.
    /// </summary>
    public enum ResultType
    {
        None = 0,
        OK = 1, Ok = OK, YES = OK, Yes = OK, POSITIVE = OK, Success = OK,
        NO = 2, No = NO, NEGATIVE = NO,
        CANCEL = 3, Cancel = CANCEL,
    }

    public ResultType Type { get; }
    public object Data { get; }

    public DialogResult(ResultType type, object data = null)
    {
        Type = type;
        Data = data;
    }
}
