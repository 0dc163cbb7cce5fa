/*
 * Stand-in for the notebook's NewWordListv1.6Helper.dll (NWLHelper). The word list is kept in
 * memory for the process; each call returns 1 for yes or done and 0 for no.
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

struct phrase
{
    char *headWord;
    struct phrase *next;
};

static struct phrase *words = NULL;

static struct phrase **find(const char *headWord)
{
    struct phrase **p = &words;
    while (*p != NULL && strcmp((*p)->headWord, headWord) != 0)
        p = &(*p)->next;
    return p;
}

int IsNWLReady(const char *dataFilePath)
{
    return dataFilePath != NULL && access(dataFilePath, F_OK) == 0;
}

int IsInNWL(const char *headWord)
{
    return *find(headWord) != NULL;
}

int InsertNWLPhrase(const char *headWord, const char *defi, const char *phonetic)
{
    struct phrase **p = find(headWord);
    if (*p != NULL)
        return 0;
    *p = calloc(1, sizeof(struct phrase));
    (*p)->headWord = strdup(headWord);
    return 1;
}

int DeletePhraseInNWL(const char *headWord)
{
    struct phrase **p = find(headWord);
    struct phrase *found = *p;
    if (found == NULL)
        return 0;
    *p = found->next;
    free(found->headWord);
    free(found);
    return 1;
}
