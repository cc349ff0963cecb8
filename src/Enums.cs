namespace Balloons
{
    /// <summary>
    /// First field of a receiver line: 0 is the own balloon.
    /// </summary>
    public enum LabelType
    {
        BALLOON = 0
    }

    /// <summary>
    /// Where a stored message came from (the server marks balloons with 1, phone fixes with 2).
    /// </summary>
    public enum MessageSource
    {
        Bluetooth = 1
    }

    public enum MessageUploadStatus
    {
        NotUploaded = 0
    }
}
