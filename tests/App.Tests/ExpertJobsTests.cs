using System;
using System.IO;
using System.Linq;
using App;
using Resources;
using Xunit;

namespace App.Tests
{
    public class ExpertJobsTests
    {
        static ExpertJobsTests()
        {
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "expert-jobs-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        [Fact]
        public void NavigatorListsProgramsOfTheKindsTheCompilerReadsAndICustomResolvesThem()
        {
            Directory.CreateDirectory(Path.Combine(ResultCache.GetCacheDirectory(), "sub"));
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "Ea" + FileExtensions.CSharp), "");
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "notes.txt"), "");
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "Top" + FileExtensions.Mql4), "");
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "sub", "Ind" + FileExtensions.CSharp), "");
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "sub", "Top" + FileExtensions.Mql5), "");

            Assert.Equal(new[] { "Ea" + FileExtensions.CSharp }, ExpertCompiler.ListExpertFiles());
            string sub = "sub" + Path.DirectorySeparatorChar;
            Assert.Equal(new[] { sub + "Ind" + FileExtensions.CSharp, sub + "Top" + FileExtensions.Mql5, "Top" + FileExtensions.Mql4 }, ResultCache.GetCachedFiles());
            // iCustom's lookup: the bare name, the preferred kind first.
            Assert.Equal(sub + "Ind" + FileExtensions.CSharp, ResultCache.FindBestMatch("Ind", null));
            Assert.Equal("Top" + FileExtensions.Mql4, ResultCache.FindBestMatch("Top", FileExtensions.Mql4));
        }
    }
}
