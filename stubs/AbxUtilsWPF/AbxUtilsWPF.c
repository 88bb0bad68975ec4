/*
 * Stand-in for libs/AbxUtilsWPF.dll, the maker's own native library, which can't be had.
 * Encrypt XORs the data with a fresh random secret of secretLength bytes and returns the hex of
 * the secret followed by the hex of the result, as an ANSI string the caller does not free.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static void to_hex(const unsigned char *bytes, size_t length, char *out)
{
    size_t i;
    for (i = 0; i < length; i++)
        sprintf(out + 2 * i, "%02x", bytes[i]);
}

char *Encrypt(const char *data, int secretLength)
{
    size_t length = strlen(data), i;
    unsigned char *secret = malloc(secretLength), *result = malloc(length);
    char *out = malloc(2 * (secretLength + length) + 1);
    FILE *random = fopen("/dev/urandom", "rb");

    if (secret == NULL || result == NULL || out == NULL || random == NULL
        || fread(secret, 1, secretLength, random) != (size_t)secretLength) {
        if (random != NULL)
            fclose(random);
        free(secret);
        free(result);
        free(out);
        return NULL;
    }
    fclose(random);

    for (i = 0; i < length; i++)
        result[i] = (unsigned char)data[i] ^ secret[i % secretLength];
    to_hex(secret, secretLength, out);
    to_hex(result, length, out + 2 * secretLength);
    out[2 * (secretLength + length)] = '\0';

    free(secret);
    free(result);
    return out;
}
