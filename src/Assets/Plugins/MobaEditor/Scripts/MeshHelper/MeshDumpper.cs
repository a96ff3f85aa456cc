/*
 * Writes a mesh's vertices, bind poses and bone weights to the mesh-dump log category, one line
 * per element. Each section is bracketed by begin and end lines carrying the mesh name.
 */
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.MeshHelper
{
    public class MeshDumpper
    {
        public static void DumpMesh(Mesh curMesh)
        {
            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh vertices.begin:{0}", curMesh.name);
            // The counter restarts for each section, so the printed indices are positions within
            // that array; a 3-vertex mesh logs VERTICES 0, 1 and 2.
            int index = 0;
            foreach (var v in curMesh.vertices)
            {
                MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "VERTICES {0}:{1},{2},{3}", index++, v.x, v.y, v.z);
            }
            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh vertices.end:{0}\n", curMesh.name);

            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh bindposes.begin:{0}", curMesh.name);
            index = 0;
            // A mesh with no bind poses or bone weights yields empty arrays here, so that section
            // logs only its begin and end lines.
            foreach (var v in curMesh.bindposes)
            {
                MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "bindposes {0}:{1}", index++, v);
            }
            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh bindposes.end:{0}\n", curMesh.name);
            
            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh boneWeights.begin:{0}", curMesh.name);
            index = 0;
            foreach (BoneWeight v in curMesh.boneWeights)
            {
                MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "boneWeights{0}:{1}", index++, v);
            }
            MeshFileStreamLogger.Instance.LogFormat(MeshFileStreamLogger.LoggerCategory.MeshDump, "Dump mesh boneWeights.end:{0}\n", curMesh.name);
        }
    }
}
