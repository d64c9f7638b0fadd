/* STAND-IN: the anonymisation libraries of the grouped stay file (shared/DESIGN.md, sections 4 and 6).
 * The real libraries group the stays and anonymise them; they are outside programs that cannot be had
 * here, and the grouping is not rebuilt. This stand-in takes the GHM, the return code and the
 * classification version from each stay's first RSS line, and writes one RSA line a stay (version 213,
 * 214 or 215, as the year's library would) and one TRA line a stay, plus a short log.
 * Built once a library:
 *   -DGENRSA_2006  libdllgenrsa1010T3.so  genrsa  (9 strings)                 RSA 213
 *   -DGENRSA_2006P libdllgenrsap1010T3.so genrsap (10 strings)                RSA 213
 *   -DGENRSA_2007  libgenrsa2007.so       genrsa  (AppelDllExternes2007)      RSA 214
 *   -DGENRSA_2008  libgenrsa2008.so       genrsa  (AppelDllExternes2008)      RSA 215
 * A byte-order mark at the head of the RSS file (Mono writes one with Encoding.Default) is dropped.
 * Returns 0, or 2 when a file cannot be opened. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#if defined(GENRSA_2008)
#define RSA_VER "215"
enum { FIXE = 187, POS_NB_DAS = 181, LG_UM = 19, LG_ACT = 23, ACT_CODE = 5, ACT_NB = 21 };
#elif defined(GENRSA_2007)
#define RSA_VER "214"
enum { FIXE = 177, POS_NB_DAS = 171, LG_UM = 9, LG_ACT = 21, ACT_CODE = 3, ACT_NB = 19 };
#else
#define RSA_VER "213"
enum { FIXE = 174, POS_NB_DAS = 168, LG_UM = 9, LG_ACT = 21, ACT_CODE = 3, ACT_NB = 19 };
#endif

enum { MAX_LIG = 16384, MAX_UM = 99, MAX_DAS = 99, MAX_ACT = 999 };

/* Positions in one RSS line, by RSS version (111: stay number on 7, 113: on 20). */
typedef struct {
    int cle, fixe, naiss, sexe, um, datent, modent, prov, datsor, modsor, dest, nbdas, nbdad, nbact, dp, dr;
} Rss;
static const Rss RSS111 = { 7, 143, 64, 72, 73, 77, 85, 86, 87, 95, 96, 103, 105, 107, 109, 117 };
static const Rss RSS113 = { 20, 165, 77, 85, 86, 90, 98, 99, 100, 108, 109, 125, 127, 129, 131, 139 };

typedef struct {
    char prem[MAX_LIG];      /* first line of the stay */
    char dern[MAX_LIG];      /* last line of the stay */
    int ligne;               /* line number of the first unit in the RSS file */
    int nbum, nbdas, nbact;
    char um[MAX_UM][5];
    char das[MAX_DAS][7];
    char act[MAX_ACT][11];   /* CCAM code and phase (8), then the count (2) */
} Sejour;

static void chemin(char *dst, const char *src)
{
    size_t i;
    for (i = 0; src[i] && i < 4095; i++) dst[i] = src[i] == '\\' ? '/' : src[i];
    dst[i] = 0;
}

static int nombre(const char *s, int lg)
{
    int n = 0, i;
    for (i = 0; i < lg; i++) {
        if (s[i] < '0' || s[i] > '9') return 0;
        n = n * 10 + (s[i] - '0');
    }
    return n;
}

/* days since 1 March of year 0 of a ddMMyyyy date */
static long jours(const char *d)
{
    long j = nombre(d, 2), m = nombre(d + 2, 2), a = nombre(d + 4, 4);
    if (m < 3) { a--; m += 12; }
    return 365 * a + a / 4 - a / 100 + a / 400 + (153 * (m - 3) + 2) / 5 + j;
}

static const Rss *version(const char *l)
{
    return strncmp(l + 9, "113", 3) == 0 ? &RSS113 : &RSS111;
}

static void ecrire_sejour(FILE *rsa, FILE *tra, const Sejour *s, int index)
{
    static char l[FIXE + MAX_UM * LG_UM + MAX_DAS * 6 + MAX_ACT * LG_ACT + 1];
    const Rss *v = version(s->prem);
    const char *p = s->prem, *d = s->dern;
    int lg = FIXE + s->nbum * LG_UM + s->nbdas * 6 + s->nbact * LG_ACT, i, age;
    char tmp[16];

    memset(l, ' ', lg);
    l[lg] = 0;
    memcpy(l, p + 15, 9);                      /* FINESS */
    memcpy(l + 9, RSA_VER, 3);
    snprintf(tmp, sizeof tmp, "%010d", index); memcpy(l + 12, tmp, 10);
    memcpy(l + 22, p, 2);                      /* classification version */
    memcpy(l + 24, p + 2, 6);                  /* GHM */
    memcpy(l + 30, p + 12, 3);                 /* return code */
    l[33] = p[v->sexe];
    age = nombre(p + v->datent + 4, 4) - nombre(p + v->naiss + 4, 4);
    if (nombre(p + v->datent + 2, 2) * 100 + nombre(p + v->datent, 2) < nombre(p + v->naiss + 2, 2) * 100 + nombre(p + v->naiss, 2)) age--;
    snprintf(tmp, sizeof tmp, "%03d", age < 0 ? 0 : age % 1000); memcpy(l + 34, tmp, 3);
    snprintf(tmp, sizeof tmp, "%04ld", (jours(d + version(d)->datsor) - jours(p + v->datent)) % 10000); memcpy(l + 37, tmp, 4);
    l[41] = p[v->modent];
    l[42] = p[v->prov];
    l[43] = d[version(d)->modsor];
    l[44] = d[version(d)->dest];
    snprintf(tmp, sizeof tmp, "%02d", s->nbum); memcpy(l + 50, tmp, 2);
    memcpy(l + 52, p + v->dp, 6);
    memcpy(l + 58, p + v->dr, 6);
    snprintf(tmp, sizeof tmp, "%02d%04d", s->nbdas, s->nbact); memcpy(l + POS_NB_DAS, tmp, 6);
    for (i = 0; i < s->nbum; i++) memcpy(l + FIXE + i * LG_UM, s->um[i], 4);
    for (i = 0; i < s->nbdas; i++) memcpy(l + FIXE + s->nbum * LG_UM + i * 6, s->das[i], 6);
    for (i = 0; i < s->nbact; i++) {
        char *a = l + FIXE + s->nbum * LG_UM + s->nbdas * 6 + i * LG_ACT;
        memcpy(a + ACT_CODE, s->act[i], 8);
        memcpy(a + ACT_NB, s->act[i] + 8, 2);
    }
    fprintf(rsa, "%s\r\n", l);
    fprintf(tra, "%.*s%010d\r\n", v->cle, p + 27, s->ligne);
}

static int traiter(const char *ficEnt, const char *ficSor, const char *ficTra, const char *ficLog)
{
    char ent[4096], sor[4096], trf[4096], log[4096];
    static char l[MAX_LIG];
    static Sejour s;
    FILE *fe, *fs, *ft, *fl;
    int num = 0, nbsej = 0, nbrsa = 0, encours = 0, i;

    chemin(ent, ficEnt); chemin(sor, ficSor); chemin(trf, ficTra); chemin(log, ficLog);
    fe = fopen(ent, "r");
    fs = fopen(sor, "w");
    ft = fopen(trf, "w");
    fl = fopen(log, "w");
    if (!fe || !fs || !ft || !fl) {
        if (fe) fclose(fe);
        if (fs) fclose(fs);
        if (ft) fclose(ft);
        if (fl) fclose(fl);
        return 2;
    }
    while (fgets(l, sizeof l, fe)) {
        const Rss *v;
        int n, nbdas, nbdad, nbact;
        num++;
        l[strcspn(l, "\r\n")] = 0;
        if (num == 1 && strncmp(l, "\xEF\xBB\xBF", 3) == 0) memmove(l, l + 3, strlen(l + 2));
        if (strlen(l) < 12) continue;
        v = version(l);
        if ((int)strlen(l) < v->fixe) continue;
        if (!encours || strncmp(l + 27, s.prem + 27, v->cle) != 0) {
            if (encours) { ecrire_sejour(fs, ft, &s, ++nbrsa); }
            memset(&s, 0, sizeof s);
            strcpy(s.prem, l);
            s.ligne = num;
            encours = 1;
            nbsej++;
        }
        strcpy(s.dern, l);
        if (s.nbum < MAX_UM) memcpy(s.um[s.nbum++], l + v->um, 4);
        nbdas = nombre(l + v->nbdas, 2);
        nbdad = nombre(l + v->nbdad, 2);
        nbact = nombre(l + v->nbact, 2);
        if ((int)strlen(l) < v->fixe + 8 * (nbdas + nbdad) + 26 * nbact) continue;
        for (i = 0; i < nbdas && s.nbdas < MAX_DAS; i++) memcpy(s.das[s.nbdas++], l + v->fixe + 8 * i, 6);
        for (i = 0; i < nbact && s.nbact < MAX_ACT; i++) {
            const char *a = l + v->fixe + 8 * (nbdas + nbdad) + 26 * i;
            n = nombre(a + 24, 2);
            memcpy(s.act[s.nbact], a + 8, 8);
            snprintf(s.act[s.nbact] + 8, 3, "%02d", n > 0 ? n : 1);
            s.nbact++;
        }
    }
    if (encours) ecrire_sejour(fs, ft, &s, ++nbrsa);
    fprintf(fl, "Séjours lus : %d\r\nRSA écrits : %d\r\n", nbsej, nbrsa);
    fclose(fe); fclose(fs); fclose(ft); fclose(fl);
    return 0;
}

#if defined(GENRSA_2007) || defined(GENRSA_2008)
int genrsa(const char *ficEntree, const char *ficSortie, int chainage, const char *ficDiff, const char *ficLog,
           const char *dirTab, const char *ficUM, int statut, const char *verGenrsa, const char *ficTra)
{
    return traiter(ficEntree, ficSortie, ficTra, ficLog);
}
#elif defined(GENRSA_2006P)
int genrsap(const char *sFicEnt, const char *sFicSor, const char *sRepTab, const char *sFicUM, const char *sFicTrans,
            const char *sPathLog, const char *sPathDiff, const char *sPathLogCim, const char *sVerAgraf, const char *sPathErr)
{
    return traiter(sFicEnt, sFicSor, sFicTrans, sPathLog);
}
#else
int genrsa(const char *sFicEnt, const char *sFicSor, const char *sRepTab, const char *sFicUM, const char *sFicTrans,
           const char *sPathLog, const char *sPathDiff, const char *sLogCim, const char *sVersionGenrsa)
{
    return traiter(sFicEnt, sFicSor, sFicTrans, sPathLog);
}
#endif
