/*
 * Turns a surveyed position into the imagery's X, Y and Z; the position is given as a station's
 * coordinates plus a distance, azimuth and inclination measured from that station.
 * AddOrUpdateSurveyedLocationAttributes stores the station and the three measurements as
 * attributes under the surveyed-location definition. UpdateLocationCoordinates later reads them
 * back, projects the measurement and writes the coordinates. Only UpdateLocationCoordinates
 * changes X, Y and Z, so it has to run after the attributes change for the coordinates to follow.
 */
using Pribevel.Store.Models;
using Pribevel.Utils.Attributes;
using System;
using System.Collections.Generic;

namespace Pribevel.Store.Extensions
{
    public static class LocalImageryModelExtensions
    {
        /// <summary>
        /// Every value is read before any decision; a missing or unparsable value leaves its
        /// nullable null, and those nulls choose which of the two branches, if either, runs. When
        /// neither branch runs, X, Y and Z keep their old values.
        /// </summary>
        public static void UpdateLocationCoordinates(this LocalImageryModel imageryModel)
        {
            // Surveyed location attribute
            var hasSurveyedLocationAttributes =
                imageryModel.AttributeValues.HasAttribute(
                    SurveyedLocationAttributeTypes.DefinitionName,
                    SurveyedLocationAttributeTypes.StationName);
            var distance = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.DistanceName);
            var azimuth = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.AzimuthName);
            var inclination = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.InclinationName);

            var stationX = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationEastingName);
            var stationY = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationNorthingName);
            var stationZ = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationElevationName);
            var stationHeight = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationHeightName);

            var stationCenterline = imageryModel.AttributeValues.GetStringAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationCenterlineName);
            var stationOffset = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.StationOffsetName);
            var cameraHeight = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.CameraHeightName);

            var cameraDistanceToFace = imageryModel.AttributeValues.GetDoubleAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                SurveyedLocationAttributeTypes.CameraDistanceToFaceName);

            // This removal runs only after all values have been read, so it does not affect the
            // calculation in this call.
            imageryModel.AttributeValues.RemoveAttribute(
                SurveyedLocationAttributeTypes.DefinitionName,
                "CameraDistanceToFace");

            // The full branch needs all twelve values. If station height, centerline, offset,
            // camera height or distance to face is missing, the simpler branch below runs and
            // those corrections are skipped.
            if (hasSurveyedLocationAttributes &&
                distance.HasValue &&
                azimuth.HasValue &&
                inclination.HasValue &&
                stationX.HasValue &&
                stationY.HasValue &&
                stationZ.HasValue &&
                stationHeight.HasValue &&
                !string.IsNullOrWhiteSpace(stationCenterline) &&
                stationOffset.HasValue &&
                cameraHeight.HasValue &&
                cameraDistanceToFace.HasValue)
            {
                // The measured distance is shortened by the camera's distance to the face before
                // it is projected.
                var distance_new = distance.Value - cameraDistanceToFace.Value;
                // Azimuth runs clockwise from north, and 90 minus it gives the
                // counter-clockwise-from-east angle that Cos and Sin expect: azimuth 0 becomes 90
                // and points along +Y, while azimuth 90 becomes 0 and points along +X.
                var azimuth_new = 90d - azimuth.Value;

                // Splits the slope distance by the inclination in degrees: a distance of 10 at
                // inclination 30 gives about 8.66 horizontally and 5 vertically.
                var distanceHor = distance_new * Math.Cos(inclination.Value * Math.PI / 180d);
                var distanceHorX = distanceHor * Math.Cos(azimuth_new * Math.PI / 180d);
                var distanceHorY = distanceHor * Math.Sin(azimuth_new * Math.PI / 180d);
                var distanceHorZ = distance_new * Math.Sin(inclination.Value * Math.PI / 180d);
                distanceHorZ += cameraHeight.Value - stationHeight.Value; //Add Height of Camera over Ground

                // A centerline of "Center", compared case-insensitively, means no sideways shift;
                // "Left" makes the offset negative, and any other text keeps it positive.
                if (!stationCenterline.Equals("Center", StringComparison.CurrentCultureIgnoreCase))
                {
                    var signedStationOffset = stationOffset.Value;
                    if (stationCenterline.Equals("Left", StringComparison.CurrentCultureIgnoreCase))
                    {
                        signedStationOffset *= -1;
                    }

                    var azimConDir = -azimuth.Value;   //Convert WotingMine Diretion (CW 0=NORTH) into CON (CCW 0=EAST)
                    // Shifts across the line of sight: with azimuth 0 and an offset of 2, Y gains
                    // 0 and X gains 2, which moves the point east, to the right of a north-facing
                    // line; with azimuth 90 the same offset takes 2 off Y, again to the right.
                    distanceHorY += signedStationOffset * Math.Sin(azimConDir * Math.PI / 180d);
                    distanceHorX += signedStationOffset * Math.Cos(azimConDir * Math.PI / 180d);
                }
                // Each coordinate is rounded to six decimal places.
                imageryModel.X = Math.Round(stationX.Value + distanceHorX, 6);
                imageryModel.Y = Math.Round(stationY.Value + distanceHorY, 6);
                imageryModel.Z = Math.Round(stationZ.Value + distanceHorZ, 6);
            }
            else if (hasSurveyedLocationAttributes &&
                    distance.HasValue &&
                    azimuth.HasValue &&
                    inclination.HasValue &&
                    stationX.HasValue &&
                    stationY.HasValue &&
                    stationZ.HasValue)
            {
                // Same projection without the camera, height or offset corrections: distance 10,
                // azimuth 90 and inclination 0 put the point 10 units east of the station, at the
                // station's elevation.
                var azimuth_new = 90d - azimuth.Value;

                var distanceHor = distance.Value * Math.Cos(inclination.Value * Math.PI / 180d);
                var distanceHorX = distanceHor * Math.Cos(azimuth_new * Math.PI / 180d);
                var distanceHorY = distanceHor * Math.Sin(azimuth_new * Math.PI / 180d);
                var distanceHorZ = distance.Value * Math.Sin(inclination.Value * Math.PI / 180d);

                imageryModel.X = Math.Round(stationX.Value + distanceHorX, 6);
                imageryModel.Y = Math.Round(stationY.Value + distanceHorY, 6);
                imageryModel.Z = Math.Round(stationZ.Value + distanceHorZ, 6);
            }
        }

        /// <summary>
        /// Adds or overwrites the station name, the station's X, Y and Z and the three
        /// measurements. Other entries under the definition, such as station height or offset, keep
        /// whatever they held before. The imagery's X, Y and Z are not recalculated here.
        /// </summary>
        public static void AddOrUpdateSurveyedLocationAttributes(
            this LocalImageryModel imageryModel,
            LocalSurveyStationModel surveyStation,
            double distance,
            double azimuth,
            double inclination)
        {
            if (imageryModel != null)
            {
                if (surveyStation != null)
                {
                    // Surveyed location attributes
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationName,
                        surveyStation.Name);
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.DistanceName,
                        distance);
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.AzimuthName,
                        azimuth);
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.InclinationName,
                        inclination);

                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationEastingName,
                        surveyStation.X);
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationNorthingName,
                        surveyStation.Y);
                    imageryModel.AttributeValues.AddAttribute(
                        SurveyedLocationAttributeTypes.DefinitionName,
                        SurveyedLocationAttributeTypes.StationElevationName,
                        surveyStation.Z);
                }
                else
                {
                    // Clear entry
                    if (imageryModel.AttributeValues.Definitions.ContainsKey(SurveyedLocationAttributeTypes.DefinitionName))
                    {
                        // Removes the whole definition, including values this method never writes,
                        // so a later UpdateLocationCoordinates finds no station and leaves X, Y
                        // and Z unchanged.
                        imageryModel.AttributeValues.Definitions.Remove(SurveyedLocationAttributeTypes.DefinitionName);
                    }
                }
            }
        }
    }
}
