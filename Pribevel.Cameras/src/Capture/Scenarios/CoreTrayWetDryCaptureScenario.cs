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
    /// Builds a pipeline with two triggers: the dry core-tray image, then the wet one. The wet
    /// imagery type name is not read, since the pipeline holds one imagery type.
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
        var wetTrigger = new CaptureTriggerOperation();
        wetTrigger.OutputTargets.Add(new CaptureOperationTarget {
            ImageTypeName = scenario.WetImageTypeName,
            Settings = scenario.WetSettings,
            TargetSensorSource = SensorSources.CoreTray,
        });
        pipeline.Operations.Add(wetTrigger);
        return pipeline;

    }
}
