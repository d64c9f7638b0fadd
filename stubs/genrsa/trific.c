/* STAND-IN: trific, the native sort that CTrier.LanceTri calls (shared/DESIGN.md, section 6).
 * A byte-order mark at the head of the file (Mono writes one with Encoding.Default) is dropped.
 * Sorts the lines of the file in place, leaving out the blank ones; gives the number of lines read
 * and the number of lines kept. Returns 0, or 2 when the file cannot be opened. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int compare(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

int trific(const char *fichier, unsigned long long *nbLigTT, unsigned long long *nbLigFilt)
{
    char chemin[4096], ligne[65536], **lignes = NULL;
    size_t i, n = 0, cap = 0;
    FILE *f;

    for (i = 0; fichier[i] && i < sizeof chemin - 1; i++) chemin[i] = fichier[i] == '\\' ? '/' : fichier[i];
    chemin[i] = 0;
    *nbLigTT = *nbLigFilt = 0;
    if (!(f = fopen(chemin, "r"))) return 2;
    while (fgets(ligne, sizeof ligne, f)) {
        ligne[strcspn(ligne, "\r\n")] = 0;
        if (*nbLigTT == 0 && strncmp(ligne, "\xEF\xBB\xBF", 3) == 0) memmove(ligne, ligne + 3, strlen(ligne + 2));
        (*nbLigTT)++;
        if (strspn(ligne, " \t") == strlen(ligne)) continue;
        if (n == cap) lignes = realloc(lignes, (cap = cap ? 2 * cap : 256) * sizeof *lignes);
        lignes[n++] = strdup(ligne);
    }
    fclose(f);
    qsort(lignes, n, sizeof *lignes, compare);
    if (!(f = fopen(chemin, "w"))) return 2;
    for (i = 0; i < n; i++) {
        fprintf(f, "%s\r\n", lignes[i]);
        free(lignes[i]);
    }
    fclose(f);
    free(lignes);
    *nbLigFilt = n;
    return 0;
}
