/*
 * Replacement for the native KNX dimmer library (IscKnxDimmer) that KNXDimmerWrapper loads; it is
 * not the original library. It holds only the functions that the wrapper calls. Each dimmer runs
 * its dimming on a thread of its own: a run reads the start value once, then every
 * brightnessStepDelayMilliseconds moves by brightnessStep towards its target, calling
 * setVisibleBrightness for each step and updateKnxStatus once at its end.
 */
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

typedef void (*SetVisibleBrightness)(unsigned char brightnessNow, unsigned char dimmingProcessTarget, void *user);
typedef unsigned char (*GetVisibleBrightness)(void *user);
typedef void (*UpdateKnxStatus)(unsigned char brightness, void *user);

enum Order { NONE, RELATIVE, ABSOLUTE, STOP };

typedef struct
{
    unsigned char step;
    unsigned int delayMilliseconds;
    SetVisibleBrightness setVisibleBrightness;
    GetVisibleBrightness getVisibleBrightness;
    UpdateKnxStatus updateKnxStatus;
    void *user;
    pthread_t thread;
    pthread_mutex_t mutex;
    pthread_cond_t changed;
    enum Order order;     /* the order that waits for the thread, NONE if there is none */
    unsigned char value;  /* the order's relative code or absolute target */
    int finish;           /* Destroy waits: leave once no run is left */
    int quit;             /* Destroy does not wait: stop the run and leave */
} Dimmer;

/* The target of a run from start: a relative code moves by 100% / 2^(code-1) of 0..255, up if
   bit 3 is set, clamped to 0..255. */
static int Target(enum Order order, unsigned char value, int start)
{
    int delta;
    if (order == ABSOLUTE)
        return value;
    delta = (255 * 2 / (1 << ((value & 7) - 1)) + 1) / 2;
    if (value & 8)
        return start + delta > 255 ? 255 : start + delta;
    return start - delta < 0 ? 0 : start - delta;
}

static void *Run(void *argument)
{
    Dimmer *dimmer = argument;
    pthread_mutex_lock(&dimmer->mutex);
    while (!dimmer->quit)
    {
        enum Order order = dimmer->order;
        unsigned char value = dimmer->value;
        int now, target;
        if (order == NONE && dimmer->finish)
            break;
        if (order == NONE)
        {
            pthread_cond_wait(&dimmer->changed, &dimmer->mutex);
            continue;
        }
        dimmer->order = NONE;
        if (order == STOP)
            continue;  /* no run in progress */

        pthread_mutex_unlock(&dimmer->mutex);
        now = dimmer->getVisibleBrightness(dimmer->user);
        target = Target(order, value, now);
        pthread_mutex_lock(&dimmer->mutex);
        while (now != target && !dimmer->quit && dimmer->order == NONE)
        {
            struct timespec until;
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_sec += dimmer->delayMilliseconds / 1000;
            until.tv_nsec += (long)(dimmer->delayMilliseconds % 1000) * 1000000L;
            if (until.tv_nsec >= 1000000000L)
            {
                until.tv_sec++;
                until.tv_nsec -= 1000000000L;
            }
            while (!dimmer->quit && dimmer->order == NONE &&
                   pthread_cond_timedwait(&dimmer->changed, &dimmer->mutex, &until) == 0)
                ;
            if (dimmer->quit || dimmer->order != NONE)
                break;
            now = now < target ? (target - now > dimmer->step ? now + dimmer->step : target)
                               : (now - target > dimmer->step ? now - dimmer->step : target);
            pthread_mutex_unlock(&dimmer->mutex);
            dimmer->setVisibleBrightness((unsigned char)now, (unsigned char)target, dimmer->user);
            pthread_mutex_lock(&dimmer->mutex);
        }
        /* A new run replaces this one and reports at its own end; else this run reports. */
        if (dimmer->order == RELATIVE || dimmer->order == ABSOLUTE)
            continue;
        if (dimmer->order == STOP)
            dimmer->order = NONE;
        pthread_mutex_unlock(&dimmer->mutex);
        dimmer->updateKnxStatus((unsigned char)now, dimmer->user);
        pthread_mutex_lock(&dimmer->mutex);
    }
    pthread_mutex_unlock(&dimmer->mutex);
    return NULL;
}

/* initialOnOffState is taken for the wrapper's signature; a volume has no on/off state here. */
void *IscKnxDimmer_Create(unsigned char brightnessStep, unsigned int brightnessStepDelayMilliseconds,
                          unsigned char initialOnOffState, SetVisibleBrightness setVisibleBrightness,
                          GetVisibleBrightness getVisibleBrightness, UpdateKnxStatus updateKnxStatus, void *user)
{
    Dimmer *dimmer;
    (void)initialOnOffState;
    if (brightnessStep == 0 || !setVisibleBrightness || !getVisibleBrightness || !updateKnxStatus)
        return NULL;
    dimmer = calloc(1, sizeof(Dimmer));
    if (!dimmer)
        return NULL;
    dimmer->step = brightnessStep;
    dimmer->delayMilliseconds = brightnessStepDelayMilliseconds;
    dimmer->setVisibleBrightness = setVisibleBrightness;
    dimmer->getVisibleBrightness = getVisibleBrightness;
    dimmer->updateKnxStatus = updateKnxStatus;
    dimmer->user = user;
    pthread_mutex_init(&dimmer->mutex, NULL);
    pthread_cond_init(&dimmer->changed, NULL);
    if (pthread_create(&dimmer->thread, NULL, Run, dimmer) != 0)
    {
        pthread_cond_destroy(&dimmer->changed);
        pthread_mutex_destroy(&dimmer->mutex);
        free(dimmer);
        return NULL;
    }
    return dimmer;
}

static unsigned char Order(Dimmer *dimmer, enum Order order, unsigned char value)
{
    pthread_mutex_lock(&dimmer->mutex);
    dimmer->order = order;
    dimmer->value = value;
    pthread_cond_signal(&dimmer->changed);
    pthread_mutex_unlock(&dimmer->mutex);
    return 1;
}

/* relative is a KNX relative-dimming code: bit 3 set = up, bits 0-2 the step code, 0 = stop. */
unsigned char IscKnxDimmer_SetBrightnessRelative(void *handleDimmer, unsigned char relative)
{
    return Order(handleDimmer, (relative & 7) == 0 ? STOP : RELATIVE, relative);
}

unsigned char IscKnxDimmer_SetBrightnessAbsolute(void *handleDimmer, unsigned char absolute)
{
    return Order(handleDimmer, ABSOLUTE, absolute);
}

void IscKnxDimmer_Destroy(void *handleDimmer, unsigned char waitToFinish)
{
    Dimmer *dimmer = handleDimmer;
    pthread_mutex_lock(&dimmer->mutex);
    if (waitToFinish)
        dimmer->finish = 1;
    else
        dimmer->quit = 1;
    pthread_cond_signal(&dimmer->changed);
    pthread_mutex_unlock(&dimmer->mutex);
    pthread_join(dimmer->thread, NULL);
    pthread_cond_destroy(&dimmer->changed);
    pthread_mutex_destroy(&dimmer->mutex);
    free(dimmer);
}
