/*
 * Writes and reads the app's text log. With an MvvmCross log provider, AddLog forwards messages to
 * that logger at Info level; without one, it appends lines straight to FilePath. GetLog closes and
 * flushes the global Serilog logger before reading the file, then rebuilds that logger to write
 * verbose entries to the same path.
 */
using System;
using System.IO;
using MvvmCross.Logging;
using JalvaTro.Core.Classes;
using System.Threading.Tasks;
using Serilog;

namespace JalvaTro.Droid.PlatformServices
{
	public class DroidLog : ILog
	{
		readonly IMvxLog _log;


		/// <summary>
		/// Defaults to log.txt in the Personal special folder.
		/// </summary>
		string _FilePath = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "/log.txt");

		public string FilePath
		{
			get { return _FilePath; }
			set
			{
				_FilePath = value;
				// Each path change is itself logged, either through the provider's logger or into
				// the new file.
				this.AddLog(string.Format("LogPath change at : {0}", System.DateTime.Now.ToString()));
			}
		}

		public DroidLog(IMvxLogProvider logProvider)
		{
			_log = logProvider.GetLogFor<DroidLog>();
		}

		/// <summary>
		/// Without a provider, _log stays null and every AddLog call writes to the file.
		/// </summary>
		public DroidLog() { }

		public string AddLog(string log)
		{
			try
			{
				if (_log != null)
				{
					_log.Info(log);
				}
				else
				{
					using (var writer = new StreamWriter(FilePath, true))
					{
						writer.WriteLine(log);
					}
				}

				return log;
			}
			catch (Exception ex)
			{
				// Failures are returned as a message string instead of being thrown, so a caller
				// can only tell success by comparing the result with its input.
				return string.Format("AddLog exception : {0}", ex.Message);
			}
		}

		public async Task<string> AddLogAsync(string log)
		{
			try
			{
				if (_log != null)
				{
					_log.Info(log);
				}
				else
				{
					using (var writer = new StreamWriter(FilePath, true))
					{
						await writer.WriteLineAsync(log);
					}
				}

				return log;
			}
			catch (Exception ex)
			{
				return string.Format("AddLog exception : {0}", ex.Message);
			}
		}

		public string GetLog()
		{
			if (this.LogExists())
			{
				// Closing the global Serilog logger first flushes its buffered entries, so the
				// read below includes them.
				Log.CloseAndFlush();
				using (var sr = new StreamReader(FilePath, true))
				{
					var allData = sr.ReadToEnd();

					// After the read, the global logger is recreated at Verbose level and up,
					// writing to the same file without rolling it by size.
					Log.Logger = new LoggerConfiguration()
					.MinimumLevel.Verbose()
					.WriteTo.File(_FilePath,
                              outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                              rollOnFileSizeLimit: false)
					.CreateLogger();

					return allData;
				}
			}
			else
			{
				// With no log file, the result is an empty string and the Serilog logger is left
				// open.
				return "";
			}
		}

		public async Task<string> GetLogAsync()
		{
			if (this.LogExists())
			{
				Log.CloseAndFlush();
				using (var sr = new StreamReader(FilePath, true))
				{
					var allData = await sr.ReadToEndAsync();

					Log.Logger = new LoggerConfiguration()
					.MinimumLevel.Verbose()
					.WriteTo.File(_FilePath,
                              outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                              rollOnFileSizeLimit: false)
					.CreateLogger();


					return allData;
				}
			}
			else
			{
				return "";
			}
		}

		public bool Delete()
		{
			try
			{
				System.IO.File.Delete(FilePath);
			}
			catch (Exception e)
			{
				this.AddLog(string.Format("Log Delete failed : {0}", e.Message));
			}

			// True is returned even when the delete fails; the failure is only logged.
			return true;
		}

		public Stream GetLogContentStream()
		{
			// File.OpenRead throws when the file is missing, so callers check LogExists first.
			return System.IO.File.OpenRead(FilePath);
		}

		public bool LogExists()
		{
			return File.Exists(FilePath);
		}
	}
}
