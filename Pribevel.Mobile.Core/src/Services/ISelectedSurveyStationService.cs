/*
 * Holds the survey station picked for an image: the stored station model plus its id, workspace,
 * name, category, X, Y, Z, height and centerline side and offset, with IsManual as a read-only
 * flag.
 */
using System;
using Pribevel.Store.Models;

namespace Pribevel.Mobile.Core.Services
{
    public interface ISelectedSurveyStationService
    {
        LocalSurveyStationModel SelectedSurveyStation { get; set; }
        bool IsManual { get; }
        Guid Id { get; set; }
        Guid WorkspaceId { get; set; }
        string Name { get; set; }
        string Category { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double Height { get; set; }
        LocalSurveyStationModel.CenterLineSide CenterLine { get; set; }
        double CenterOffset { get; set; }
    }
}
