/*
 * Parses image file paths against name templates into ImageFileNameInfo and lists the templates
 * for given options. It also builds file names from a template and info, and extracts values into
 * existing info, overwriting them optionally.
 */
using Pribevel.Utils.Models;

namespace Pribevel.Utils.Services
{
    public interface IImageFileNameService
    {
        ImageFileNameInfo Parse(string filePath, string fileNameTemplate);
		
        string[] GetImageFileNameTemplates(ImageFileNameTemplateOptions options);
		
        string BuildFileName(string filenameTempate, ImageFileNameInfo info);
    	
		void ExtractValues(string str, ImageFileNameInfo target, string syntax, bool overwrite = false);
    }
}
