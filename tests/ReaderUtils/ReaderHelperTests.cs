using global::ReaderUtils;
using Xunit;

namespace SuperTicker.Tests.ReaderUtils
{
    public class ReaderHelperTests : IClassFixture<ProgramDomain>
    {
        readonly ProgramDomain program;
        public ReaderHelperTests(ProgramDomain program) { this.program = program; }

        [Fact]
        public void AppValuesComeFromTheEntryAssembly()
        {
            var values = (string[])program.Run(() => new[] { ReaderHelper.AppName, ReaderHelper.AppVersion, ReaderHelper.AppGuid,
                ReaderHelper.AppDescription, ReaderHelper.CompanyName });
            Assert.Equal(new[] { program.Product, "2.1.0.7", program.Guid.ToUpper(), "Ticker", "SuperTicker" }, values);
        }
    }
}
