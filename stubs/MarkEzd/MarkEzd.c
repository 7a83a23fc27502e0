/* Stand-in for the marking card's SDK library MarkEzd.dll, for running MarkCSharp where there is
 * no card. It is not the card's software: it exports only the lmc1_* functions the program calls.
 * A template is a UTF-8 text file, one text entity a line, "name=text". The card's ports are files
 * in the current folder: the input word is read from MarkEzd-in.txt (0 when absent), the output
 * word is written to MarkEzd-out.txt, and each mark appends the entities' texts as one line to
 * MarkEzd-marks.txt. The preview is drawn with libgdiplus, whose bitmaps Mono takes as HBITMAPs.
 * Build: gcc -shared -fPIC -o libMarkEzd.so MarkEzd.c -lgdiplus */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define MAX_ENTITY 64
#define TEXT_SIZE 256

static char names[MAX_ENTITY][TEXT_SIZE], texts[MAX_ENTITY][TEXT_SIZE];
static int count;
static void *preview;

typedef struct { float x, y, width, height; } RectF;
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipGraphicsClear(void *graphics, uint32_t argb);
int GdipGetGenericFontFamilySansSerif(void **family);
int GdipCreateFont(void *family, float size, int style, int unit, void **font);
int GdipCreateSolidFill(uint32_t argb, void **brush);
int GdipDrawString(void *graphics, const uint16_t *text, int length, void *font, const RectF *rect, void *format, void *brush);
int GdipDeleteGraphics(void *graphics);
int GdipDisposeImage(void *image);

/* Converts a zero-terminated string between encodings; out is always terminated. */
static void convert(const char *to, const char *from, const char *in, size_t inSize, char *out, size_t outSize)
{
    iconv_t cd = iconv_open(to, from);
    char *pin = (char *)in, *pout = out;
    size_t inLeft = inSize, outLeft = outSize - 2;
    iconv(cd, &pin, &inLeft, &pout, &outLeft);
    iconv_close(cd);
    pout[0] = pout[1] = 0;
}

static void utf8(const uint16_t *wide, char *out, size_t outSize)
{
    size_t n = 0;
    while (wide[n])
        n++;
    convert("UTF-8", "UTF-16LE", (const char *)wide, n * 2, out, outSize);
}

static int find(const char *name)
{
    for (int i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0)
            return i;
    return -1;
}

int lmc1_Initial(const uint16_t *ezCadPath, int testMode, void *owner) { return 0; }
int lmc1_StopMark(void) { return 0; }
int lmc1_Close(void) { return 0; }

int lmc1_LoadEzdFile(const uint16_t *fileName)
{
    char path[1024], line[2 * TEXT_SIZE];
    utf8(fileName, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return 1;
    count = 0;
    while (count < MAX_ENTITY && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (!eq)
            continue;
        *eq = 0;
        snprintf(names[count], TEXT_SIZE, "%s", line);
        snprintf(texts[count], TEXT_SIZE, "%s", eq + 1);
        count++;
    }
    fclose(f);
    return 0;
}

int lmc1_ChangeTextByName(const uint16_t *name, const uint16_t *text)
{
    char n[TEXT_SIZE];
    utf8(name, n, sizeof n);
    int i = find(n);
    if (i < 0)
        return 1;
    utf8(text, texts[i], TEXT_SIZE);
    return 0;
}

void *lmc1_GetPrevBitmap2(int width, int height)
{
    static void *font, *brush;
    void *graphics, *family;
    if (!font) {
        GdipGetGenericFontFamilySansSerif(&family);
        GdipCreateFont(family, 16, 0, 2, &font);
        GdipCreateSolidFill(0xFF000000, &brush);
    }
    if (preview)
        GdipDisposeImage(preview);
    GdipCreateBitmapFromScan0(width, height, 0, 0x26200A, NULL, &preview);
    GdipGetImageGraphicsContext(preview, &graphics);
    GdipGraphicsClear(graphics, 0xFFFFFFFF);
    for (int i = 0; i < count; i++) {
        char line[2 * TEXT_SIZE + 2];
        uint16_t wide[2 * TEXT_SIZE + 2];
        RectF rect = { 10, 10 + 24 * i, width - 20, 24 };
        snprintf(line, sizeof line, "%s: %s", names[i], texts[i]);
        convert("UTF-16LE", "UTF-8", line, strlen(line), (char *)wide, sizeof wide);
        GdipDrawString(graphics, wide, -1, font, &rect, NULL, brush);
    }
    GdipDeleteGraphics(graphics);
    return preview;
}

int lmc1_Mark(int fly)
{
    FILE *f = fopen("MarkEzd-marks.txt", "a");
    if (!f)
        return 1;
    for (int i = 0; i < count; i++)
        fprintf(f, i ? "\t%s" : "%s", texts[i]);
    fprintf(f, "\n");
    fclose(f);
    return 0;
}

int lmc1_ReadPort(uint16_t *data)
{
    int value = 0;
    FILE *f = fopen("MarkEzd-in.txt", "r");
    if (f) {
        if (fscanf(f, "%d", &value) != 1)
            value = 0;
        fclose(f);
    }
    *data = (uint16_t)value;
    return 0;
}

int lmc1_WritePort(uint16_t data)
{
    FILE *f = fopen("MarkEzd-out.txt.tmp", "w");
    if (!f)
        return 1;
    fprintf(f, "%d\n", data);
    fclose(f);
    return rename("MarkEzd-out.txt.tmp", "MarkEzd-out.txt");
}
