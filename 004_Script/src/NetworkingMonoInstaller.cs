/*
 * Sets up the network proxy before binding networking services. When the proxy config file exists,
 * its host and port are applied to the default request client and kept in a WebProxy. That
 * WebProxy is then bound for injection alongside a non-lazy NetworkRepository.
 */
using System;
using Script.Patcher;
using System.IO;
using System.Net;
using Script.Supports.Utils;
using UnityEngine;
using Zenject;
using RequestClient = Studio.NorveVik.RequestClient;

public class NetworkingMonoInstaller : MonoInstaller
{
  
    [Tooltip("Path to a proxy config file")]
    public Studio.Common.Path.DynamicPathBase proxyConfigPath;
    
    /// <summary>
    /// Stays null when the config file is absent or when parsing or applying the settings fails.
    /// </summary>
    private WebProxy _webProxyInstance;

    public override void InstallBindings()
    {
        if (File.Exists(proxyConfigPath.Path))
        {
            SetProxyServerSettings(proxyConfigPath.Path);
        }
        
        // IfNotBound keeps any WebProxy binding already made elsewhere.
        Container.BindInterfacesAndSelfTo<WebProxy>().FromInstance(_webProxyInstance).AsSingle().NonLazy().IfNotBound();
        Container.BindInterfacesAndSelfTo<NetworkRepository>().AsSingle().NonLazy();
    }
    
    private void SetProxyServerSettings(string filePath)
    {
        // The file is read outside the try, so read errors propagate out of InstallBindings; only
        // parse and apply errors are caught below.
        string readText = File.ReadAllText(filePath);
        try
        {
            string hostString;
            ProxyServerSettingUtility.ParseProxyServerHostString(readText, out hostString, out int port);
            RequestClient.DefaultClient.SetProxyFromIPAndPort(hostString, port);
            _webProxyInstance = new WebProxy(hostString, port);
            
            Debug.Log($"<color=green>Proxy Server Settings Set to {hostString}:{port}</color>");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // On failure the default client's proxy is cleared and the bound instance reset, so
            // requests go out without a proxy.
            RequestClient.DefaultClient.Proxy = null;
            _webProxyInstance = null;
        }
    }

}
