/*
 * Builds a Serilog logger that writes to the console and to a daily-rolling file. GetLogger asks
 * GetLoggerConfiguration for settings, which reads the LoggerConfiguration section of
 * logconfig.json from the application base directory and then replaces each missing value with a
 * constant default. Because of that step, GetLogger can use RetainedDays.Value and IsDebug.Value
 * without null checks. GetLogPath and GetOutputTemplate handle the path and template fallbacks.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using LoggerConfiguration = Common.Configuration.LoggerConfiguration;

namespace Common.Logging;

public class LoggerFactory
{
    private const string ConfigurationFileName = "logconfig.json";
    private const string DefaultFileOutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";
    private const string ServiceProgramDataDirectory = "Pritatro Solutions\\USB Drive Transfer Agent";
    private const string LogsDirectory = "Logs";
    private const int DefaultRetainedDays = 14;
    private const int DefaultRetainedFileCount = 28;
    private const long DefaultSizeLimitBytes = 1024 * 1024 * 1024; // 1GB

    public ILogger GetLogger(string logFileNameWithoutPath)
    {
        LoggerConfiguration loggerConfiguration = GetLoggerConfiguration();

        var logPath = Path.Combine(loggerConfiguration.Path, logFileNameWithoutPath);
        // Verbose only sets the file sink's own restriction; events must still pass the logger's
        // minimum level, Information or Debug, before reaching the file.
        var logLevel = LogEventLevel.Verbose;

        // Microsoft sources log at Information and above and the EcmAvailabilityTracker source at
        // Warning and above. Files roll each day and on reaching the size limit, and old files are
        // removed past the file count or the day limit, 28 files or 14 days by default.
        Serilog.LoggerConfiguration loggerConfig = new Serilog.LoggerConfiguration()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
            .MinimumLevel.Override("TransferService.Application.Trackers.EcmAvailabilityTracker", LogEventLevel.Warning)
            .MinimumLevel.Information()
            .Enrich.FromLogContext()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(logPath, logLevel, loggerConfiguration.FileOutputTemplate,
                fileSizeLimitBytes: loggerConfiguration.SizeLimitBytes, rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true, retainedFileCountLimit: loggerConfiguration.RetainedFileCount,
                retainedFileTimeLimit: TimeSpan.FromDays(loggerConfiguration.RetainedDays.Value));

        // Debug replaces the Information minimum set above, and the Verbose file restriction lets
        // debug events into the file too.
        if (loggerConfiguration.IsDebug.Value)
        {
            loggerConfig.MinimumLevel.Debug();
        }

        return loggerConfig.CreateLogger();
    }

    private static LoggerConfiguration GetLoggerConfiguration()
    {
        LoggerConfiguration settingsFromFile = ReadLoggerConfigurationFromFile();

        // Each null value gets its default; for example, a file giving only RetainedDays of 7
        // yields 7 days, 28 files, a 1 GB limit and IsDebug false.
        return new LoggerConfiguration
        {
            Path = GetLogPath(settingsFromFile.Path),
            SizeLimitBytes = settingsFromFile.SizeLimitBytes ?? DefaultSizeLimitBytes,
            RetainedDays = settingsFromFile.RetainedDays ?? DefaultRetainedDays,
            RetainedFileCount = settingsFromFile.RetainedFileCount ?? DefaultRetainedFileCount,
            FileOutputTemplate = GetOutputTemplate(settingsFromFile.FileOutputTemplate),
            IsDebug = settingsFromFile.IsDebug ?? false
        };
    }

    /// <summary>
    /// A configured path is used only if it is non-empty and already exists; otherwise logs go to
    /// the service's Logs directory under the common application data folder.
    /// </summary>
    private static string GetLogPath(string path)
    {
        return !string.IsNullOrEmpty(path) && Directory.Exists(path)
            ? path
            : Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                ServiceProgramDataDirectory, LogsDirectory);
    }

    private static string GetOutputTemplate(string outputTemplate)
    {
        return !string.IsNullOrEmpty(outputTemplate) ? outputTemplate : DefaultFileOutputTemplate;
    }

    /// <summary>
    /// A missing logconfig.json yields an all-null configuration, so every setting takes its
    /// default; any other exception propagates to the caller.
    /// </summary>
    private static LoggerConfiguration ReadLoggerConfigurationFromFile()
    {
        try
        {
            IConfigurationRoot configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile(ConfigurationFileName).Build();

            var loggerConfiguration = new LoggerConfiguration();
            configuration.GetSection("LoggerConfiguration").Bind(loggerConfiguration);
            return loggerConfiguration;
        }
        catch (FileNotFoundException)
        {
            return new LoggerConfiguration();
        }
    }
}
