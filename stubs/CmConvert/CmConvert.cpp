// 替身：厂商原生库 CmConvert 的入口，以 gdk-pixbuf、libtiff、cairo、poppler-cpp 实现；0 为完成，负数为失败
#include <algorithm>
#include <string>
#include <vector>
#include <cairo-pdf.h>
#include <gdk-pixbuf/gdk-pixbuf.h>
#include <poppler-document.h>
#include <poppler-page.h>
#include <poppler-page-renderer.h>
#include <tiffio.h>

typedef void (*ProgressCallBack)(int page, int pageCount);

static ProgressCallBack g_callBack;
static std::vector<std::string> g_tifList, g_pdfList;
static volatile bool g_cancel;
static int g_tifQuality;

// 每个影像写成一页，报告进度，被取消则停止
template <typename F>
static int ConvertList(const std::vector<std::string> &list, F writePage)
{
    g_cancel = false;
    if (list.empty())
    {
        return -1;
    }
    for (size_t i = 0; i < list.size(); i++)
    {
        GdkPixbuf *pixbuf = gdk_pixbuf_new_from_file(list[i].c_str(), nullptr);
        if (!pixbuf)
        {
            return -1;
        }
        bool ok = writePage(pixbuf, gdk_pixbuf_get_width(pixbuf), gdk_pixbuf_get_height(pixbuf));
        g_object_unref(pixbuf);
        if (!ok)
        {
            return -1;
        }
        if (g_callBack)
        {
            g_callBack(i + 1, list.size());
        }
        if (g_cancel)
        {
            return -2;
        }
    }
    return 0;
}

extern "C"
{
int RegConvertProgressCB(ProgressCallBack callBack)
{
    g_callBack = callBack;
    return 0;
}

int AddFileToTIFList(const char *path)
{
    g_tifList.push_back(path);
    return 0;
}

int AddFileToPDFList(const char *path)
{
    g_pdfList.push_back(path);
    return 0;
}

// 只用到方式 1：JPEG
int SetTifCodeOption(int code, int quality)
{
    g_tifQuality = quality;
    return 0;
}

int ConvertToTif(const char *dstPath)
{
    TIFF *tif = TIFFOpen(dstPath, "w");
    if (!tif)
    {
        return -1;
    }
    int ret = ConvertList(g_tifList, [&](GdkPixbuf *pixbuf, int w, int h)
    {
        const guchar *pixels = gdk_pixbuf_read_pixels(pixbuf);
        std::vector<guchar> rgb(w * h * 3);
        for (size_t j = 0; j < rgb.size(); j++)
        {
            rgb[j] = pixels[j / 3 / w * gdk_pixbuf_get_rowstride(pixbuf) + j / 3 % w * gdk_pixbuf_get_n_channels(pixbuf) + j % 3];
        }
        TIFFSetField(tif, TIFFTAG_IMAGEWIDTH, w);
        TIFFSetField(tif, TIFFTAG_IMAGELENGTH, h);
        TIFFSetField(tif, TIFFTAG_BITSPERSAMPLE, 8);
        TIFFSetField(tif, TIFFTAG_SAMPLESPERPIXEL, 3);
        TIFFSetField(tif, TIFFTAG_PHOTOMETRIC, PHOTOMETRIC_RGB);
        TIFFSetField(tif, TIFFTAG_COMPRESSION, COMPRESSION_JPEG);
        TIFFSetField(tif, TIFFTAG_JPEGQUALITY, g_tifQuality);
        return TIFFWriteEncodedStrip(tif, 0, rgb.data(), rgb.size()) >= 0 && TIFFWriteDirectory(tif);
    });
    TIFFClose(tif);
    return ret;
}

int ConvertToPDF(const char *dstPath, int quality)
{
    cairo_surface_t *pdf = cairo_pdf_surface_create(dstPath, 1, 1);
    cairo_t *cr = cairo_create(pdf);
    std::string jpegQuality = std::to_string(quality);
    int ret = ConvertList(g_pdfList, [&](GdkPixbuf *pixbuf, int w, int h)
    {
        gchar *jpeg;
        gsize length;
        if (!gdk_pixbuf_save_to_buffer(pixbuf, &jpeg, &length, "jpeg", nullptr, "quality", jpegQuality.c_str(), nullptr))
        {
            return false;
        }
        // cairo-pdf 直接嵌入所附的 JPEG 数据
        cairo_surface_t *image = cairo_image_surface_create(CAIRO_FORMAT_RGB24, w, h);
        cairo_surface_set_mime_data(image, CAIRO_MIME_TYPE_JPEG, (unsigned char *)jpeg, length, g_free, jpeg);
        cairo_pdf_surface_set_size(pdf, w, h);
        cairo_set_source_surface(cr, image, 0, 0);
        cairo_paint(cr);
        cairo_show_page(cr);
        cairo_surface_destroy(image);
        return true;
    });
    cairo_destroy(cr);
    cairo_surface_finish(pdf);
    if (ret == 0 && cairo_surface_status(pdf))
    {
        ret = -1;
    }
    cairo_surface_destroy(pdf);
    return ret;
}

int ClearConvert(int type)
{
    (type == 1 ? g_pdfList : g_tifList).clear();
    g_callBack = nullptr;
    return 0;
}

int CancelConvert()
{
    g_cancel = true;
    return 0;
}

int GetPDFPageCount(const char *pdfPath, const char *password, int *pageCount)
{
    poppler::document *doc = poppler::document::load_from_file(pdfPath, password, password);
    if (!doc)
    {
        return -1;
    }
    *pageCount = doc->pages();
    delete doc;
    return 0;
}

// 页码从 1 起
int PDFRenderPages(const char *pdfPath, const char *password, const char *outPath, int start, int end, int dpi)
{
    poppler::document *doc = poppler::document::load_from_file(pdfPath, password, password);
    if (!doc)
    {
        return -1;
    }
    poppler::page_renderer renderer;
    int ret = 0;
    for (int i = start; i <= end && ret == 0; i++)
    {
        poppler::page *page = doc->create_page(i - 1);
        char number[16];
        snprintf(number, sizeof number, "_%04d", i);
        std::string file = outPath;
        file.insert(std::min(file.rfind('.'), file.size()), number);
        if (!page || !renderer.render_page(page, dpi, dpi).save(file, "jpeg"))
        {
            ret = -1;
        }
        delete page;
    }
    delete doc;
    return ret;
}
}
