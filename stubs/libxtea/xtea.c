/* Stand-in for the native libxtea.dll that XteaLibraryDotNet imports: XTEA (64-bit blocks,
 * 32 cycles, 128-bit key from the first 16 bytes of the key) and standard base64.
 * Sizes: a plain text is zero-padded to whole 8-byte blocks; a trailing partial block is left as zeros. */
#include <stdint.h>
#include <string.h>

#define BLOCK 8
#define DELTA 0x9E3779B9u

static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

static void block(uint8_t *b, const uint32_t k[4], int encrypt)
{
    uint32_t v0 = get32(b), v1 = get32(b + 4), sum = encrypt ? 0 : DELTA * 32;
    for (int i = 0; i < 32; i++) {
        if (encrypt) {
            v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + k[sum & 3]);
            sum += DELTA;
            v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + k[(sum >> 11) & 3]);
        } else {
            v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + k[(sum >> 11) & 3]);
            sum -= DELTA;
            v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + k[sum & 3]);
        }
    }
    put32(b, v0);
    put32(b + 4, v1);
}

int GetCryptedSize(int len) { return (len + BLOCK - 1) / BLOCK * BLOCK; }
int GetCryptedSizePlusByte(int len) { return GetCryptedSize(len + 1); }
int GetBase64Size(int n) { int chars = (n + 2) / 3 * 4; return chars + chars / 76 + 1; }
int GetPlainSize(int n) { return n / 4 * 3; }

/* mode 1 encrypts, 0 decrypts; returns the bytes written to output */
int xtea_crypt(const uint8_t *input, int input_size, uint8_t *output, int output_size, const uint8_t *key, uint8_t mode)
{
    uint32_t k[4];
    int whole = output_size / BLOCK * BLOCK;
    for (int i = 0; i < 4; i++)
        k[i] = get32(key + 4 * i);
    memset(output, 0, output_size);
    memcpy(output, input, input_size < whole ? input_size : whole);
    for (int i = 0; i < whole; i += BLOCK)
        block(output + i, k, mode);
    return whole;
}

static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

int base64_encode(const uint8_t *input, char *output, int len, uint8_t newline_flag)
{
    int o = 0;
    for (int i = 0; i < len; i += 3) {
        uint32_t v = input[i] << 16 | (i + 1 < len ? input[i + 1] << 8 : 0) | (i + 2 < len ? input[i + 2] : 0);
        output[o++] = alphabet[v >> 18 & 63];
        output[o++] = alphabet[v >> 12 & 63];
        output[o++] = i + 1 < len ? alphabet[v >> 6 & 63] : '=';
        output[o++] = i + 2 < len ? alphabet[v & 63] : '=';
        if (newline_flag && (i / 3 + 1) % 19 == 0)
            output[o++] = '\n';
    }
    output[o] = 0;
    return o;
}

int base64_decode(const char *input, uint8_t *output, int len)
{
    uint32_t v = 0;
    int bits = 0, o = 0;
    for (int i = 0; i < len && input[i] != '='; i++) {
        const char *p = input[i] ? strchr(alphabet, input[i]) : NULL;
        if (!p)
            continue;
        v = v << 6 | (uint32_t)(p - alphabet);
        bits += 6;
        if (bits >= 8) {
            bits -= 8;
            output[o++] = v >> bits & 0xFF;
        }
    }
    return o;
}
