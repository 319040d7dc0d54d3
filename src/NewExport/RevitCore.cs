/*
 * Declares cdecl entry points of the native RevitCore.dll for sizing geometry storage, adding tree
 * nodes and geometry, and assembling the output file. Each call returns an int.
 */
using System;
using System.Runtime.InteropServices;

namespace IXRONO.NewExport
{
    public class RevitCore
    {
        // 引用核心DLL
        public const string RevitCoreDLL = "RevitCore.dll";

        [DllImport(RevitCoreDLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int SetConsoleWindow();

        [DllImport(RevitCoreDLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int InitializeGeometry(int count, int treeCount);

        [DllImport(RevitCoreDLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddTree(string id, string pId, string name);

        /// <summary>
        /// Arrays reach native code as bare pointers with no length, so the count arguments tell
        /// the core how much to read.
        /// </summary>
        [DllImport(RevitCoreDLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int AddGeometry(string id, string gId, string pId, string name, string texName, float[] position, float[] rotation, float[] scale, int[] color, int facetCount, int vertexCount, int[] vertexIndices, float[] vertexCoords, string modelAttr, int uvCount, int uvNum, int[] pUvCount, float[] pUv, string uvTexture, float[] pUvColor);

        [DllImport(RevitCoreDLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static int DataAssembly(String fileName, string version, string dataType);

    }
}
