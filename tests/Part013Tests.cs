using System.IO;
using Autodesk.Infrastructure.ContentTools.Storage;
using Xunit;

namespace Tests
{
    public class Part013Tests
    {
        public class Settings : JSONSerial<Settings>
        {
            public string Name { get; set; }
        }

        [Fact]
        public void JsonSerialRoundTrip()
        {
            var file = Path.GetTempFileName();
            new Settings { Name = "abc" }.ToFile(file);
            Assert.Equal("abc", JSONSerial<Settings>.FromFile(file).Name);
            File.Delete(file);
        }
    }
}
