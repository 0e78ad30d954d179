/*
 * Details of one workflow version, including its id, label, authorship, upload time and file size.
 */
namespace WorkfloPlus.Core.WebApi.Workflows.DataContracts
{
	using System;

	public class MyWorkflowVersion
	{
		public Guid   VersionId     { get; set; }
		public string Version       { get; set; }
		public string Description   { get; set; }
		/// <summary>
		/// A long, so sizes over the int range fit.
		/// </summary>
		public long   FileSizeInBytes   { get; set; }
		public DateTime  LastUpdated   { get; set; }
		public string UploadedBy    { get; set; }
		public string Author        { get; set; }
	}
}
