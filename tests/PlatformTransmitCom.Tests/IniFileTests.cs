/*
 * Checks how the manager's C2APIKey and dialog flag travel through the ini file.
 * setLiteComDataToIniFile writes them as "C2APIKey:" and "DoNotShowDialogInitialization:" lines,
 * and both getLiteComDataFromIniFile and getComDataFromIniFile read them back. Each test calls
 * TestFolder.Use before it touches the file named by the static msIniFile.
 */
using System.IO;
using PlatformTransmitCom;
using Xunit;

namespace PlatformTransmitCom.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void SetThenGetGivesBackKeyAndFlag()
        {
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(3, "8.1", 5);
            TestFolder.Use();
            pManager.msC2APIKey = "KEY-1";
            pManager.mbDoNotShowDialogInitialization = true;
            // Writes "KEY-1" and true. Both fields are then overwritten, so each read below has to
            // restore them from the file.
            pManager.setLiteComDataToIniFile();

            // The fields are reset before each read, so the second read cannot pass on values left
            // by the first.
            pManager.msC2APIKey = "other";
            pManager.mbDoNotShowDialogInitialization = false;
            pManager.getLiteComDataFromIniFile();
            Assert.Equal("KEY-1", pManager.msC2APIKey);
            Assert.True(pManager.mbDoNotShowDialogInitialization);

            pManager.msC2APIKey = "other";
            pManager.mbDoNotShowDialogInitialization = false;
            pManager.getComDataFromIniFile();
            Assert.Equal("KEY-1", pManager.msC2APIKey);
            Assert.True(pManager.mbDoNotShowDialogInitialization);
        }

        [Fact]
        public void SetReplacesBothKeysInPlaceAndKeepsOtherLines()
        {
            // This manager has no key or version; only how it writes the file matters here.
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(2, false);
            TestFolder.Use();
            // The file holds the two known lines between three other lines, so the test can see
            // whether the write keeps the others in place.
            File.WriteAllText(PlatformTransmitComManager.msIniFile,
                "Top: 1\nC2APIKey: OLD\nMiddle: 2\nDoNotShowDialogInitialization: yes\nEnd: 3\n");
            pManager.msC2APIKey = "NEW";
            pManager.mbDoNotShowDialogInitialization = false;

            pManager.setLiteComDataToIniFile();

            // Only the two known lines change, and they stay where they were. The flag is written
            // as "no" for false, and the other lines and their endings remain as they were.
            Assert.Equal("Top: 1\nC2APIKey: NEW\nMiddle: 2\nDoNotShowDialogInitialization: no\nEnd: 3\n",
                File.ReadAllText(PlatformTransmitComManager.msIniFile));
        }

        [Theory]
        [InlineData("No", false)]
        [InlineData("yes", true)]
        public void DialogFlagIsFalseOnlyForNo(string sValue, bool bExpected)
        {
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(4, false);
            TestFolder.Use();
            File.WriteAllText(PlatformTransmitComManager.msIniFile, "DoNotShowDialogInitialization: " + sValue + "\n");

            pManager.getLiteComDataFromIniFile();
            Assert.Equal(bExpected, pManager.mbDoNotShowDialogInitialization);
            pManager.getComDataFromIniFile();
            Assert.Equal(bExpected, pManager.mbDoNotShowDialogInitialization);
        }

        [Fact]
        public void MissingFileReadsEmptyKeyAndFalse()
        {
            // The test expects no ini file to exist at this point.
            PlatformTransmitComManager pManager = new PlatformTransmitComManager(3, false);
            TestFolder.Use();

            pManager.msC2APIKey = "stale";
            pManager.mbDoNotShowDialogInitialization = true;
            // With no file, both reads clear the key to an empty string and the flag to false
            // instead of keeping the stale values.
            pManager.getLiteComDataFromIniFile();
            Assert.Equal("", pManager.msC2APIKey);
            Assert.False(pManager.mbDoNotShowDialogInitialization);

            pManager.msC2APIKey = "stale";
            pManager.mbDoNotShowDialogInitialization = true;
            pManager.getComDataFromIniFile();
            Assert.Equal("", pManager.msC2APIKey);
            Assert.False(pManager.mbDoNotShowDialogInitialization);
        }
    }
}
