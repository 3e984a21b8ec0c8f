/*
 * Deserializes one server reply for a procedure case through the app's REST client and checks that
 * the resulting ProcedureCase has its nested procedure, specialty, resolutions, viewpoints, steps
 * and videos filled. It also checks that the case's lookup methods reach those parts.
 */
using System;
using System.Linq;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using JaltaTra.DataAccessLayer.DTO;
using Xunit;

namespace JalviZa.Tests
{
    public class CaseJsonTests
    {
        /// <summary>
        /// The keys are mostly snake_case and the recording date is written day first. The asserts
        /// below only hold if the client's deserializer maps these keys onto the model properties
        /// and reads that date format.
        /// </summary>
        const string CaseJson = @"{""clientVersionValid"":true,""isError"":false,""procedureCase"":{
            ""id"":12,""procedure_id"":3,""name"":""Case A"",""recording_date"":""25/03/2024"",""subject_gender"":""Male"",
            ""subject_age"":54,""level_of_difficulty"":2,""sponsor_logo_file_name"":""logo.png"",""sponsor_logo_file_size"":120,""downloadsLeft"":3,
            ""procedure"":{""id"":3,""name"":""Hip"",""specialty_id"":1,""specialty"":{""id"":1,""name"":""Orthopaedics""}},
            ""video_resolutions"":[{""id"":1,""name"":""thumb"",""horizontal_resolution"":320,""vertical_resolution"":180},{""id"":2,""name"":""full"",""horizontal_resolution"":1280,""vertical_resolution"":720}],
            ""viewpoints"":[{""id"":5,""name"":""Overhead"",""camera_type"":0},{""id"":6,""name"":""Room"",""camera_type"":1}],
            ""steps"":[{""id"":40,""procedure_case_id"":12,""order_nr"":0,""name"":""Incision"",""image_id"":9,""image"":{""id"":9,""file_name"":""s.png"",""file_size"":70},
                ""videos"":[{""id"":100,""procedure_step_id"":40,""viewpoint_id"":6,""video_resolution_id"":2,""video_file_size"":2048,""initial_lat"":10.5,""initial_lon"":-20}]}]}}";

        [Fact]
        public void ServerCaseJsonFillsTheCaseThroughTheClientsSettings()
        {
            // The result comes back through the out parameter, as a DTO that wraps the case found
            // under procedureCase.
            new JalviZaRestClient().Deserialize(CaseJson, out ProcedureCaseDTO dto);
            ProcedureCase procedureCase = dto.ProcedureCase;

            Assert.Equal(new DateTime(2024, 3, 25), procedureCase.RecordingDate);
            Assert.Equal(3, procedureCase.ProcedureID);
            Assert.Equal("Orthopaedics", procedureCase.Procedure.Specialty.Name);
            // The two resolutions differ in name and size, so 1280 here and 320 below show which
            // entry each getter returned.
            Assert.Equal(1280, procedureCase.GetFullResolution().HorizontalResolution);
            Assert.Equal(320, procedureCase.GetThumbnailResolution().HorizontalResolution);
            // Viewpoint 6 carries camera_type 1 in the JSON, so this checks that 1 maps to
            // Video360.
            Assert.Equal(CameraViewpoint.CameraType.Video360, procedureCase.GetCameraViewpoint(6).MyCameraType);
            ProcedureStep step = procedureCase.Steps.Single();
            Assert.Equal(70u, step.Image.FileSize);
            // Only video 100 has viewpoint_id 6 and video_resolution_id 2, so its initial_lat of
            // 10.5 is the expected value.
            ProcedureStepVideo video = step.GetVideo(6, procedureCase.GetFullResolution());
            Assert.Equal(10.5f, video.InitialLat);
            // downloadsLeft is 3 in the JSON, which makes this true.
            Assert.True(procedureCase.HasDownloadsLeft());
        }
    }
}
