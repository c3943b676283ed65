/*
 * Directories a pipeline uses for images and temporary files, fixed at construction by private
 * setters.
 */
namespace Pribevel.Cameras.Capture;
public class CapturePipelineSettings {
    public CapturePipelineSettings(string imageDirectory, string tempDirectory) {
        ImageDirectory = imageDirectory;
        TempDirectory = tempDirectory;
    }

    public string ImageDirectory { get; private set; }
    public string TempDirectory { get; private set; }
}
