/*
 * Builds procedure cases shaped like the server's JSON and passes them through the app's own REST
 * client deserializer, so tests get model objects as a download would produce them. Step, image
 * and video IDs are all derived from the case ID.
 */
using System;
using System.Linq;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using JaltaTra.DataAccessLayer.DTO;

namespace JalviZa.Tests
{
    /// <summary>Cases as the server's JSON gives them: steps out of order, every viewpoint at every resolution.</summary>
    static class TestCases
    {
        public static string Json(int caseId, string name, int procedureId, int[] viewpoints, int[] resolutions)
        {
            // Viewpoint 6 gets camera type 1, and every other viewpoint gets 0.
            string Viewpoint(int id) => $@"{{""id"":{id},""name"":""View {id}"",""camera_type"":{(id == 6 ? 1 : 0)}}}";
            // Sizes scale with the ID, so resolution 2 is 640 by 360 and resolution 1 is 320 by
            // 180.
            string Resolution(int id) => $@"{{""id"":{id},""name"":""R{id}"",""horizontal_resolution"":{id * 320},""vertical_resolution"":{id * 180}}}";
            string Step(int order)
            {
                // Step ID is caseId * 10 + order, and the image takes the same ID. A video ID adds
                // viewpoint and resolution to the step ID: case 12, order 1, viewpoint 6,
                // resolution 2 gives step 121 and video 12162.
                int stepId = caseId * 10 + order;
                string videos = string.Join(",", viewpoints.SelectMany(v => resolutions.Select(r =>
                    $@"{{""id"":{stepId * 100 + v * 10 + r},""procedure_step_id"":{stepId},""viewpoint_id"":{v},""video_resolution_id"":{r},""video_file_size"":100}}")));
                return $@"{{""id"":{stepId},""procedure_case_id"":{caseId},""order_nr"":{order},""name"":""Step {order}"",""image_id"":{stepId},
                    ""image"":{{""id"":{stepId},""file_name"":""s.png"",""file_size"":70}},""videos"":[{videos}]}}";
            }
            // Step 1 is written before step 0, so anything reading the case must order the steps
            // itself.
            return $@"{{""id"":{caseId},""procedure_id"":{procedureId},""name"":""{name}"",""recording_date"":""25/03/2024"",
                ""procedure"":{{""id"":{procedureId},""name"":""Procedure {procedureId}"",""specialty_id"":1,""specialty"":{{""id"":1,""name"":""Orthopaedics""}}}},
                ""video_resolutions"":[{string.Join(",", resolutions.Select(Resolution))}],""viewpoints"":[{string.Join(",", viewpoints.Select(Viewpoint))}],
                ""steps"":[{Step(1)},{Step(0)}]}}";
        }

        public static ProcedureCase Case(int caseId, string name, int procedureId, int[] viewpoints, int[] resolutions)
        {
            // The JSON is wrapped under procedureCase to match the DTO that the client fills.
            new JalviZaRestClient().Deserialize(@"{""procedureCase"":" + Json(caseId, name, procedureId, viewpoints, resolutions) + "}", out ProcedureCaseDTO dto);
            return dto.ProcedureCase;
        }
    }
}
