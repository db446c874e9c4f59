namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// The plug-in's debug log: one text file under App_Data/Logs of the application
/// </summary>
public class ZENDATRALogger
{
    private readonly bool _writeTime;

    /// <param name="writeTime">Whether each message starts with the time (UTC) it was written</param>
    public ZENDATRALogger(bool writeTime)
    {
        _writeTime = writeTime;
    }

    public string GetLogFilePath()
    {
        return Path.Combine(AppContext.BaseDirectory, "App_Data", "Logs", $"{PluginDefaults.SystemName}.log");
    }

    public async Task LogMessageAsync(string message)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(GetLogFilePath()));
        await File.AppendAllTextAsync(GetLogFilePath(), (_writeTime ? $"{DateTime.UtcNow:u} " : string.Empty) + message + Environment.NewLine);
    }

    /// <returns>The log's content, or null when there is no log</returns>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        return File.Exists(GetLogFilePath()) ? await File.ReadAllBytesAsync(GetLogFilePath()) : null;
    }

    public void ClearLogFile()
    {
        if (File.Exists(GetLogFilePath()))
            File.WriteAllText(GetLogFilePath(), string.Empty);
    }
}
