/*
 * Contract for two cluster-id calculations over a string array and its size, plus an
 * install-folder setter.
 */
using System;

namespace RalveZa.Plugin.BatteryExtender
{
    public interface ILibrary
    {
        int calculateClusterId(string[] tableDiffs, int tableDiffsize);

        int calculateClusterIdV2(string[] tableDiffs, int tableDiffsize);

        void setInstallFolder(String path);
    }
}
