using System.IO;

namespace TeldeVik.RestClient 
{
	//used for file uploads

	public class FileParameter
	{
	    /// <summary>
	    /// Filename.
	    /// </summary>
	    /// <value>The name of the file.</value>
	    public string FileName {get; set;}
	    /// <summary>
	    /// Key/name.
	    /// </summary>
	    /// <value>Key or name of the File</value>
	    public string Name {get; set;}
	    /// <summary>
	    /// Gets or sets the data.
	    /// </summary>
	    /// <value>The data.</value>
	    public byte[] Data { get; set; }
	}
}
