/*
 * Exercises the ColorManagementTool models. The tests apply a profile to the devices of a node
 * found over loopback, load and save profile files, and check the view models that scale values
 * between display units and the stored integers. The apply test waits on the FinishedWork event,
 * whose arguments carry the work name and a statistics object.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using ColorManagementTool.helper;
using ColorManagementTool.model;
using NodeStandIn;
using Xunit;
using ZensaTra.ColorCalculations;
using ZensaTra.DPB;
using ZensaTra.Network;
using static ZensaTra.Tests.ArtNetTests;

namespace ZensaTra.Tests
{
    [Collection("network")]
    public class ColorManagementToolTests
    {
        [Fact]
        public void ApplyToDevicesSendsTheProfileToDevicesThatTakeIt()
        {
            using (S3NetNodeStandIn node = S3NetTests.StartNode())
            {
                var model = new ColorManagementToolModel(new NetIF("lo", LOCAL), new IPEndPoint(NODE, 17740));
                try
                {
                    FinishedWorkEventArgs finished = null;
                    var done = new ManualResetEventSlim();
                    model.FinishedWork += (s, e) => { finished = e; done.Set(); };
                    DPBColorManagementParameters profile = DPBColorManagementParameters.PROFILE_7X4_CW;
                    model.ApplyColorManagement(profile);
                    // The work finishes through the event, so the test blocks on it, with 15 s as
                    // the bound for the whole job.
                    Assert.True(done.Wait(15000));

                    Assert.Equal(WorkNames.ApplyDevicesSetCM, finished.WorkName);
                    var statistics = Assert.IsType<SetColorManagementStatistics>(finished.ResultObject);
                    // Of the three devices, only devices 0 and 1 are expected to take the profile.
                    // The third, which lacks the ColorManagement flag, counts as neither succeeded
                    // nor failed.
                    Assert.Equal(2, statistics.Succeeded);
                    Assert.Equal(0, statistics.Failed);
                    Assert.Equal(new uint[] { 0, 1 }, statistics.Results.ConvertAll(r => r.Device));
                    Assert.Equal(DPBCRC.GetCRC(profile.GetBytes()), statistics.Results[1].Result.CRC);
                    Assert.Equal(100, model.WorkProgress);

                    Assert.Equal(profile.GetBytes(), node.Devices[0].ColorProfile);
                    Assert.Equal(profile.GetBytes(), node.Devices[1].ColorProfile);
                    // The node's own record of each device shows which devices really stored the
                    // bytes.
                    Assert.NotEqual(profile.GetBytes(), node.Devices[2].ColorProfile);
                }
                finally { model.Close(); }
            }
        }

        [Fact]
        public void EditModelLoadsAndSavesProfiles()
        {
            var model = new EditColorProfileModel();
            model.LoadColorProfileFromFile(Path.Combine(ColorManagementToolModel.LIBRARY_PATH, "sRGB.s3cmp"), true);
            Assert.Equal(DPBColorManagementParameters.PROFILE_SRGB, model.ColorManagementParameters);
            Assert.Equal(0.64, model.ColorProfile.TargetRedCx);

            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ColorManagementToolModel.FILE_PROFILE_EXTENSION);
            string other = Path.GetTempFileName();
            try
            {
                model.SaveColorProfileToFile(file);
                var reloaded = new EditColorProfileModel();
                reloaded.LoadColorProfileFromFile(file, false);
                Assert.Equal(DPBColorManagementParameters.PROFILE_SRGB, reloaded.ColorManagementParameters);
                // The test expects the save to make the saved file's folder the user profile
                // directory. The trailing separator is trimmed only for the comparison.
                Assert.Equal(Path.GetDirectoryName(file), ColorManagementToolModel.GetUserProfileDirectory().TrimEnd(Path.DirectorySeparatorChar));

                File.WriteAllText(other, "<Playlist Type=\"List\" />");
                // A file with a different root element must be refused with an exception.
                Assert.ThrowsAny<Exception>(() => reloaded.LoadColorProfileFromFile(other, false));
            }
            finally { File.Delete(file); File.Delete(other); }
        }

        [Fact]
        public void ViewModelsScaleValuesAndMoveTheWhitePoint()
        {
            var cmp = new DPBColorManagementParameters();
            var profile = new CMParameterViewModel(cmp) { TargetRedCx = 0.64, IntensityCurveValue = 2.2, ProfileName = "A name of twenty chars" };
            // Chromaticity is stored times 10000 (0.64 becomes 6400) and the intensity curve times
            // 1000 (2.2 becomes 2200). The profile name is cut to 16 characters.
            Assert.Equal(6400, cmp.TargetRedCx);
            Assert.Equal(2200, cmp.IntensityCurveValue);
            Assert.Equal("A name of twenty", cmp.ProfileName);
            cmp.TargetGreenCy = 6000;
            // The view model reads through to the shared parameters, so a change made directly on
            // cmp shows up scaled back: 6000 becomes 0.6.
            Assert.Equal(0.6, profile.TargetGreenCy);

            var whitePoint = new ColorManagementViewModel { ColorManagementParameter = cmp };
            // The test expects CCT to snap to a step that grows with temperature: 2987 goes to the
            // nearest 10, 7260 to the nearest 100.
            foreach (var (input, coerced) in new[] { (2987, 2990), (4020, 4000), (7260, 7300) })
            {
                whitePoint.CCT = input;
                Assert.Equal(coerced, whitePoint.CCT);
            }
            whitePoint.CCT = 6500;
            Point expected = CCTHelper.ConvertCCTToCiePoint(6500).XY;
            // Both view models wrap the same cmp, so setting CCT on one moves the other's white
            // point to the Planckian point, rounded to four decimals.
            Assert.Equal(Math.Round(expected.X, 4), profile.TargetWhiteCx, 4);
            Assert.Equal(Math.Round(expected.Y, 4), profile.TargetWhiteCy, 4);
        }
    }
}
