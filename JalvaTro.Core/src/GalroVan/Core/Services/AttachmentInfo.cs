/*
 * Carries one captured or picked file's bytes and metadata, plus the exceptions AttachmentService
 * throws for oversized and blacklisted files.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalroVan.Core.Services
{
	public class AttachmentInfo : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public string Name { get; set; }
		public byte[] FileData { get; set; }
		/// <summary>
		/// Only SelectFile fills Size and MimeType; camera and gallery results leave them at their
		/// defaults.
		/// </summary>
		public long Size { get; set; }
		public string MimeType { get; set; }
		public DateTime FileUpdatedAt { get; set; }
	}


	public class BigFileExeption : Exception
	{
	}

	public class BlackListFileExeption : Exception
	{
		public BlackListFileExeption(string message) : base(message)
		{
		}
	}
}
