// RevitCore: native core of the NewExport job. Keeps the family/type tree and the geometry
// handed over by RevitCore.cs and writes them as a UTF-8 JSON .telrobexModel file.
#include <cmath>
#include <cstdio>
#include <fstream>
#include <string>
#include <vector>

#ifdef _WIN32
#define EXPORT extern "C" __declspec(dllexport)
#else
#define EXPORT extern "C"
#endif

static std::vector<std::string> trees, geos;

static std::string JsonString(const char* s)
{
    if (!s) return "null";
    std::string r = "\"";
    for (; *s; ++s) {
        unsigned char c = *s;
        if (c == '"' || c == '\\') { r += '\\'; r += c; }
        else if (c < 0x20) { char b[8]; snprintf(b, sizeof b, "\\u%04x", c); r += b; }
        else r += c;
    }
    return r + "\"";
}

static std::string JsonNumber(float v)
{
    if (!std::isfinite(v)) return "null";
    char b[32]; snprintf(b, sizeof b, "%.9g", v); return b;
}
static std::string JsonNumber(int v) { return std::to_string(v); }

template <class T> static std::string JsonArray(const T* p, long n)
{
    if (!p) return "null";
    std::string r = "[";
    for (long i = 0; i < n; i++) { if (i) r += ','; r += JsonNumber(p[i]); }
    return r + "]";
}

// Objects in the top-level JSON array of material subsets; pUvColor holds 4 floats per subset.
static int Subsets(const char* s)
{
    int d = 0, n = 0; bool q = false;
    for (; s && *s; ++s) {
        char c = *s;
        if (q) { if (c == '\\' && s[1]) ++s; else if (c == '"') q = false; }
        else if (c == '"') q = true;
        else if (c == '[' || c == '{') { if (c == '{' && d == 1) ++n; ++d; }
        else if (c == ']' || c == '}') --d;
    }
    return n;
}

EXPORT int SetConsoleWindow() { return 0; }

EXPORT int InitializeGeometry(int count, int treeCount)
{
    geos.clear(); trees.clear();
    geos.reserve(count > 0 ? count : 0); trees.reserve(treeCount > 0 ? treeCount : 0);
    return 1;
}

EXPORT int AddTree(const char* id, const char* pId, const char* name)
{
    trees.push_back("{\"id\":" + JsonString(id) + ",\"pId\":" + JsonString(pId) + ",\"name\":" + JsonString(name) + "}");
    return 1;
}

EXPORT int AddGeometry(const char* id, const char* gId, const char* pId, const char* name, const char* texName,
                   const float* position, const float* rotation, const float* scale, const int* color,
                   int facetCount, int vertexCount, const int* indices, const float* vertices, const char* modelAttr,
                   int uvCount, int uvNum, const int* pUvCount, const float* pUv, const char* uvTexture, const float* pUvColor)
{
    std::string g = "{\"id\":" + JsonString(id) + ",\"gId\":" + JsonString(gId) + ",\"pId\":" + JsonString(pId) + ",\"name\":" + JsonString(name)
        + ",\"texName\":" + JsonString(texName) + ",\"position\":" + JsonArray(position, 3) + ",\"rotation\":" + JsonArray(rotation, 3)
        + ",\"scale\":" + JsonArray(scale, 3) + ",\"color\":" + JsonArray(color, 4)
        + ",\"facetCount\":" + JsonNumber(facetCount) + ",\"vertexCount\":" + JsonNumber(vertexCount)
        + ",\"indices\":" + JsonArray(indices, 3L * facetCount) + ",\"vertices\":" + JsonArray(vertices, 3L * vertexCount)
        + ",\"modelAttr\":" + JsonString(modelAttr) + ",\"uvCount\":" + JsonNumber(uvCount) + ",\"uvNum\":" + JsonNumber(uvNum)
        + ",\"pUvCount\":" + JsonArray(pUvCount, uvNum) + ",\"pUv\":" + JsonArray(pUv, 2L * uvCount)
        + ",\"uvTexture\":" + JsonString(uvTexture) + ",\"pUvColor\":" + JsonArray(pUvColor, 4L * Subsets(texName)) + "}";
    geos.push_back(std::move(g));
    return 1;
}

EXPORT int DataAssembly(const char* fileName, const char* version, const char* dataType)
{
    if (!fileName) return 0;
    std::string path = fileName;
#ifndef _WIN32
    for (char& c : path) if (c == '\\') c = '/';
#endif
    std::ofstream f(path, std::ios::binary);
    if (!f) return 0;
    f << "{\"version\":" << JsonString(version) << ",\"type\":" << JsonString(dataType) << ",\"tree\":[";
    for (size_t i = 0; i < trees.size(); i++) f << (i ? "," : "") << trees[i];
    f << "],\"geometries\":[";
    for (size_t i = 0; i < geos.size(); i++) f << (i ? "," : "") << geos[i];
    f << "]}\n";
    f.close();
    return f ? 1 : 0;
}
