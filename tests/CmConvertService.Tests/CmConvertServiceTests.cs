/*
 * xUnit tests that drive the CmConvertService implementation through its interface on two sample
 * images, using a status of zero as success. Each test instance gets a fresh temporary folder,
 * then checks TIFF page count and progress, PDF size across compression levels, cancelling from a
 * callback, bad input, page counting and JPEG rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CmConvertService.Enum;
using Xunit;

namespace CmConvertService.Tests
{
    /// <summary>
    /// 原生列表是全局的，测试须依次运行
    /// </summary>
    public class CmConvertServiceTests
    {
        private readonly ICmConvertService service = new lmpl.CmConvertService();
        /// <summary>
        /// The trailing slash lets the tests build file paths by plain concatenation.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName + "/";
        private readonly List<string> images = new List<string> { "Data/a.jpg", "Data/b.png" };

        private string MakePdf(ImageCompressionEnum compression)
        {
            // The file is named after the enum value, for example "High.pdf", so PDFs at different
            // levels don't overwrite each other.
            var path = dir + compression + ".pdf";
            Assert.Equal(0, service.ConvertToPdf(images, path, compression, null));
            return path;
        }

        [Fact]
        public void ConvertToTif_WritesPagesWithProgress()
        {
            var progress = new List<(int, int)>();
            var path = dir + "a.tif";
            Assert.Equal(0, service.ConvertToTif(images, path, (page, count) => progress.Add((page, count))));
            Assert.Equal(new[] { (1, 2), (2, 2) }, progress);
            var tif = File.ReadAllBytes(path);
            int pages = 0;
            // Walks the TIFF directory chain: bytes 4 to 7 give the first directory offset, and
            // each directory has a 2-byte entry count, 12 bytes per entry, then a 4-byte next
            // offset, with 0 ending the chain. A directory at 8 with 10 entries has its next
            // offset at 8+2+120=130.
            for (int ifd = BitConverter.ToInt32(tif, 4); ifd != 0; pages++)
            {
                ifd = BitConverter.ToInt32(tif, ifd + 2 + 12 * BitConverter.ToUInt16(tif, ifd));
            }
            Assert.Equal(2, pages);
        }

        [Fact]
        public void ConvertToPdf_WritesPagesAtQuality()
        {
            var high = MakePdf(ImageCompressionEnum.High);
            Assert.Equal(2, service.GetPdfPageCount(high));
            // High compression is expected to give a smaller file than Low.
            Assert.True(new FileInfo(high).Length < new FileInfo(MakePdf(ImageCompressionEnum.Low)).Length);
        }

        [Fact]
        public void CancelConvert_StopsAfterCurrentPage()
        {
            var pages = new List<int>();
            Assert.NotEqual(0, service.ConvertToTif(images, dir + "a.tif", (page, count) =>
            {
                pages.Add(page);
                // Cancelling inside the first progress call must stop the run, so only page 1 is
                // seen.
                service.CancelConvert();
            }));
            Assert.Equal(new[] { 1 }, pages);
            // A later conversion still succeeds, so cancelling leaves no lasting state.
            Assert.Equal(0, service.ConvertToTif(images, dir + "b.tif", null));
        }

        [Fact]
        public void Convert_FailsOnBadInput()
        {
            var path = dir + "a.pdf";
            Assert.NotEqual(0, service.ConvertToTif(new List<string> { "none.jpg" }, dir + "a.tif", null));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.ConvertToPdf(images, path, (ImageCompressionEnum)9, null));
            Assert.Equal(0, service.ConvertToPdf(images.GetRange(0, 1), path, ImageCompressionEnum.Low, null));
            Assert.Equal(1, service.GetPdfPageCount(path));
            // A missing PDF yields a count of 0 rather than an exception.
            Assert.Equal(0, service.GetPdfPageCount(dir + "none.pdf"));
        }

        [Fact]
        public async Task PDFConvertToImage_RendersJpegs()
        {
            var folder = dir + "pages/";
            var pdf = MakePdf(ImageCompressionEnum.Standard);
            var files = await service.PDFConvertToImage(pdf, folder, 1, 2);
            Assert.Equal(new[] { folder + "Standard_0001.jpg", folder + "Standard_0002.jpg" }, files);
            // 0xD8FF is the bytes FF D8 read little-endian, the JPEG start marker.
            Assert.All(files, file => Assert.Equal(0xD8FF, BitConverter.ToUInt16(File.ReadAllBytes(file))));
            // Rendering only page 2 returns just the second file name.
            Assert.Equal(files.GetRange(1, 1), await service.PDFConvertToImage(pdf, folder, 2, 2));
        }
    }
}
