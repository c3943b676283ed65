using Pribevel.Imaging;

namespace Pribevel.Cameras.Capture.Scenarios;
public class CoreTrayWetDryCaptureScenario {

    public string DryImageryTypeName { get; set; }
    public string DryImageTypeName { get; set; }
    public CameraSettings DrySettings { get; set; }
    public string WetImageryTypeName { get; set; }
    public string WetImageTypeName { get; set; }
    public CameraSettings WetSettings { get; set; }

    /// <summary>
    /// Builds a pipeline with one trigger that captures only the dry core-tray image. The wet
    /// properties are not read here, so they have no effect on the result.
    /// </summary>
    public static CapturePipeline Generate(CoreTrayWetDryCaptureScenario scenario) {

        // The pipeline's imagery type comes from the dry settings.
        var pipeline = new CapturePipeline {
            Control = {
                ImageryTypeName = scenario.DryImageryTypeName
            },
        };
        var trigger = new CaptureTriggerOperation();
        var output = new CaptureOperationTarget {
            ImageTypeName = scenario.DryImageTypeName,
            Settings = scenario.DrySettings,
            TargetSensorSource = SensorSources.CoreTray,
        };
        trigger.OutputTargets.Add(output);
        pipeline.Operations.Add(trigger);
        return pipeline;

    }
}
