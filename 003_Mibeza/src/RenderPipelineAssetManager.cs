/*
 * On Awake, looks up the running device's model in an inspector list and, if found, makes that
 * entry's render pipeline asset the global default.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using System;

public class RenderPipelineAssetManager : MonoBehaviour
{
    [Serializable]
    class DeviceSettings
    {
        public string deviceModel;
        public RenderPipelineAsset pipelineAsset;
    }
    [SerializeField]
    List<DeviceSettings> devices = new List<DeviceSettings>();

    void Awake()
    {
        OverrideRenderAssetForDevice();
    }

    void OverrideRenderAssetForDevice()
    {
        var currentDeviceModel = SystemInfo.deviceModel;
        // Exact string match; with duplicate models the first entry wins, and an unlisted device
        // keeps the current pipeline.
        var deviceIndex = devices.FindIndex((d) => d.deviceModel == currentDeviceModel);
        if (deviceIndex >= 0)
        {
            GraphicsSettings.defaultRenderPipeline = devices[deviceIndex].pipelineAsset;
        }
    }
}
