/// <summary>
/// Builds a dated file name by putting the current date and an underscore before the file part,
/// keeping the directory and extension; for example logs\app.log becomes
/// logs\&lt;yyyMMdd&gt;_app.log.
/// </summary>
public static class MyPathExtensions
{
    public static string IncludeDate(this string fileName)
    {
        // quick checks
        if (fileName == null)
        {
            return null;
        }
        
        if (fileName == string.Empty)
        {
            return string.Empty;
        }
        
        // split filename into components
        string filePath = System.IO.Path.GetDirectoryName(fileName);
        // Path.Combine rejects null, so a null directory becomes empty and the result has no
        // directory part.
        if (filePath == null)
        {
            filePath = string.Empty;
        }

        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
        if (onlyFileName == null)
        {
            onlyFileName = string.Empty;
        }

        // rebuild the filename    
        string fileNameCombine = System.IO.Path.Combine(filePath, System.DateTime.Now.ToString("yyyMMdd") + "_" + onlyFileName);
        string fileNameExtension = System.IO.Path.GetExtension(fileName);
        if (fileNameExtension == null)
        {
            fileNameExtension = string.Empty;
        }
          
        // The extension, including its dot, is added after Combine so it stays after the
        // date-prefixed name.
        return fileNameCombine + fileNameExtension;
        
    } // end of IncludeDate
} // end of class MyPathExtensions!
