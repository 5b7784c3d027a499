/*
 * Round-trips models through the mappers, asserting that the fields survive each hop: a server
 * response into a Project, that Project into its offline model and back, and a labour entry
 * through its offline model and back.
 */
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Data;
using System.Collections.Generic;
using Xunit;

namespace JalvaTro.Tests
{
    public class DataMappingTests
    {
        [Fact]
        public void ProjectResponseMapsToProjectAndThroughItsOfflineModelBack()
        {
            var response = new ProjectResponseModel
            {
                Id = 7,
                Name = "Bridge",
                BillingMode = (int)BillingEnum.BillingMode.Standard,
                ProjectBillingModeExpiration = (int)BillingEnum.BillingModeExpiration.Expired,
                SytaliaActivityFinishMode = (int)BuildaryActivityFinishMode.Delete,
                FileTypesBlackList = new List<string> { "exe", "bat" },
            };

            // The three calls chain response to Project to offline model to Project again, and the
            // asserts below check every hop.
            var project = ProjectMapper.Map(new Project(), response);
            var offline = ProjectMapper.Map(new ProjectOfflineModel(), project);
            var back = ProjectMapper.Map(new Project(), offline);

            // The response's SytaliaActivityFinishMode arrives as the Project's
            // BuildaryActivityFinishMode, while the offline model keeps the Sytalia name.
            Assert.Equal(BuildaryActivityFinishMode.Delete, project.BuildaryActivityFinishMode);
            Assert.Equal(BuildaryActivityFinishMode.Delete, offline.SytaliaActivityFinishMode);
            // The blacklist is stored offline as one comma-joined string and comes back as the two
            // items exe and bat, in that order.
            Assert.Equal("exe,bat", offline.FileTypesBlackList);
            Assert.Equal(BillingEnum.BillingMode.Standard, back.ProjectBillingMode);
            Assert.Equal(BillingEnum.BillingModeExpiration.Expired, back.ProjectBillingModeExpiration);
            Assert.Equal(BuildaryActivityFinishMode.Delete, back.BuildaryActivityFinishMode);
            Assert.Equal(new[] { "exe", "bat" }, back.FileTypesBlackList);
        }

        [Fact]
        public void LabourEntryKeepsItsEditStateThroughTheOfflineStore()
        {
            // A negative id and the New edit state must both come back unchanged from the offline
            // model.
            var entry = new LabourEntry { Id = -3, Name = "Mason", Quantity = 2, Hours = 8, EditState = EditState.New };

            var offline = LabourMapper.Map(new LabourEntryOfflineModel(), entry);
            var back = LabourMapper.Map(new LabourEntry(), offline);

            Assert.Equal(EditState.New, offline.EditState);
            Assert.Equal(EditState.New, back.EditState);
            Assert.Equal(-3, back.Id);
            Assert.Equal("Mason", back.Name);
            Assert.Equal(8, back.Hours);
        }
    }
}
