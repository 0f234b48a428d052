/*
 * Stand-in for the BI-300 driver library ZalroRio.dll and the board behind it; neither is on
 * these machines. Built as libZalroRio.so beside the program, where Mono finds it for
 * DllImport("ZalroRio.dll"). The board's state is a key=value text file named by the
 * environment variable ZALRORIO_DEVICE, read at every call; SetFunction and SetShippingMode
 * write into it. A call while stopped, or with a file or key that cannot be read, fails.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 2)
typedef struct {
    uint16_t Model[9];
    uint16_t Version[7];
    int32_t Amount;
} INFO;
#pragma pack(pop)

typedef struct {
    int32_t Percent1, Percent2;
    double Temperature1, Temperature2;
    bool Charging1, Charging2, Present1, Present2, PresentAC;
} BAT;

typedef struct {
    double AmbientTemperature1, AmbientTemperature2, OutputPower, OutputCurrent, OutputVoltage;
} CHG;

typedef struct {
    bool Enabled1, Enabled2, Enabled3, Enabled4;
    int32_t Sec1, Sec2, Watt2, Sec4;
} FUNC;

static bool started;
static char board[8192];

/* Reads the whole board file into board; false when it cannot be read. */
static bool load(void) {
    const char *path = getenv("ZALRORIO_DEVICE");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) {
        return false;
    }
    size_t n = fread(board, 1, sizeof(board) - 1, f);
    board[n] = '\0';
    fclose(f);
    return true;
}

/* Finds "key=" at the start of a line of board and returns its value, or NULL. */
static const char *find(const char *key) {
    size_t len = strlen(key);
    for (const char *line = board; line; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : NULL) {
        if (strncmp(line, key, len) == 0 && line[len] == '=') {
            return line + len + 1;
        }
    }
    return NULL;
}

static bool number(const char *key, double *value) {
    const char *text = find(key);
    char *end;
    if (!text) {
        return false;
    }
    *value = strtod(text, &end);
    return end != text;
}

static bool integer(const char *key, int32_t *value) {
    double d;
    if (!number(key, &d)) {
        return false;
    }
    *value = (int32_t)d;
    return true;
}

static bool flag(const char *key, bool *value) {
    double d;
    if (!number(key, &d)) {
        return false;
    }
    *value = d != 0;
    return true;
}

/* Copies the value of key into a UTF-16 field of size slots, keeping one for the terminator. */
static bool text(const char *key, uint16_t *field, size_t size) {
    const char *value = find(key);
    if (!value) {
        return false;
    }
    for (size_t i = 0; i + 1 < size && value[i] && value[i] != '\n' && value[i] != '\r'; i++) {
        field[i] = (unsigned char)value[i];
    }
    return true;
}

/* Sets key to value in the board file, replacing its line or adding one. */
static bool store(const char *key, long value) {
    size_t len = strlen(key);
    bool done = false;
    FILE *f;
    if (!load() || !(f = fopen(getenv("ZALRORIO_DEVICE"), "w"))) {
        return false;
    }
    for (const char *line = board; *line;) {
        const char *next = strchr(line, '\n');
        int size = next ? (int)(next - line) : (int)strlen(line);
        if (strncmp(line, key, len) == 0 && line[len] == '=') {
            fprintf(f, "%s=%ld\n", key, value);
            done = true;
        } else {
            fprintf(f, "%.*s\n", size, line);
        }
        line += size + (next != NULL);
    }
    if (!done) {
        fprintf(f, "%s=%ld\n", key, value);
    }
    return fclose(f) == 0;
}

static bool ready(void) {
    return started && load();
}

bool BatteryManagementStart(void) {
    started = load();
    return started;
}

bool BatteryManagementStop(void) {
    started = false;
    return true;
}

bool BatteryManagementCheckDevice(bool *alive) {
    return ready() && flag("Alive", alive);
}

bool BatteryManagementGetSleep(bool *sleep) {
    return ready() && flag("Sleep", sleep);
}

bool BatteryManagementGetInformation(INFO *info) {
    return ready() && text("Model", info->Model, 9) && text("Version", info->Version, 7) && integer("Amount", &info->Amount);
}

bool BatteryManagementGetBattery(BAT *bat) {
    return ready()
        && integer("Percent1", &bat->Percent1) && integer("Percent2", &bat->Percent2)
        && number("Temperature1", &bat->Temperature1) && number("Temperature2", &bat->Temperature2)
        && flag("Charging1", &bat->Charging1) && flag("Charging2", &bat->Charging2)
        && flag("Present1", &bat->Present1) && flag("Present2", &bat->Present2) && flag("PresentAC", &bat->PresentAC);
}

bool BatteryManagementGetCharger(CHG *chg) {
    return ready()
        && number("AmbientTemperature1", &chg->AmbientTemperature1) && number("AmbientTemperature2", &chg->AmbientTemperature2)
        && number("OutputPower", &chg->OutputPower) && number("OutputCurrent", &chg->OutputCurrent)
        && number("OutputVoltage", &chg->OutputVoltage);
}

bool BatteryManagementGetFunction(FUNC *func) {
    return ready()
        && flag("Enabled1", &func->Enabled1) && flag("Enabled2", &func->Enabled2)
        && flag("Enabled3", &func->Enabled3) && flag("Enabled4", &func->Enabled4)
        && integer("Sec1", &func->Sec1) && integer("Sec2", &func->Sec2)
        && integer("Watt2", &func->Watt2) && integer("Sec4", &func->Sec4);
}

bool BatteryManagementSetFunction(FUNC func) {
    return ready()
        && store("Enabled1", func.Enabled1) && store("Enabled2", func.Enabled2)
        && store("Enabled3", func.Enabled3) && store("Enabled4", func.Enabled4)
        && store("Sec1", func.Sec1) && store("Sec2", func.Sec2)
        && store("Watt2", func.Watt2) && store("Sec4", func.Sec4);
}

bool BatteryManagementSetShippingMode(int32_t battery) {
    return ready() && store("ShippingMode", battery);
}
