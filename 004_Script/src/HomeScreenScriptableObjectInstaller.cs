using Script.StudioZenject.Signals;
using System.Text;
using UnityEngine;
using Zenject;
using System;
using Script.ActivityTracking.Services;

/// <summary>
/// Installs the home screen bindings from prefab references set on this asset; Validate runs first
/// so a missing reference fails the whole install with one listed message.
/// </summary>
[CreateAssetMenu(fileName = "HomeScreenScriptableObjectInstaller", menuName = "Installers/HomeScreenScriptableObjectInstaller")]
public class HomeScreenScriptableObjectInstaller : ScriptableObjectInstaller<HomeScreenScriptableObjectInstaller>
{
    #region HomeScreen Early Access Prefab

    [SerializeField]
    [Tooltip("HomeScreen UI Prefab with HomeScreen component")]
    private HomeScreen homeScreenEarlyAccess;

    #endregion

    #region HomeScreen Prefabs

    [Header("Root HomeScreen Prefab")]
    [SerializeField]
    [Tooltip("HomeScreen UI Prefab with HomeScreen component")]
    private HomeScreen homeScreenPrefab;

    [Header("Nested HomeScreen Prefabs")]
    [SerializeField]
    [Tooltip("Model Texture Prefab")]
    private HomeScreen_ModelTexture modelTexturePrefab;

    #endregion

    

    public override void InstallBindings()
    {
        // Must run before any binding, otherwise a null prefab would only fail later when a
        // factory creates an instance.
        Validate();

        // This local hides the field of the same name; the factory below is bound to the prefab's
        // GameObject.
        GameObject homeScreenPrefab = this.homeScreenPrefab.gameObject;

        // AsSingle makes this factory the only HomeScreen_Factory binding in the container.
        Container.BindFactory<HomeScreen, HomeScreen_Factory>().FromComponentInNewPrefab(homeScreenPrefab).AsSingle();
      
        // No AsSingle here, so each Create call instantiates a new copy of the model texture
        // prefab.
        Container.BindFactory<HomeScreen_ModelTexture, HomeScreen_ModelTexture_Factory>().FromComponentInNewPrefab(modelTexturePrefab);

        Container.DeclareSignal<HomeScreenOpenSignal>();
        Container.DeclareSignal<HomeScreenClosedSignal>();

        // NonLazy creates the tracking service at install time, so it exists before either home
        // screen signal can fire.
        Container.BindInterfacesAndSelfTo<HomeScreenTrackingService>().AsSingle().NonLazy();

    }

    /// <summary>
    /// Validate all instance variables are set before creating the instances for the bindings. 
    /// </summary>
    private void Validate()
    {
        // Every reference is checked before throwing, so one exception names all missing settings
        // at once, each followed by ", ".
        bool exceptionDetected = false;
        StringBuilder validationOutput = new StringBuilder();

        exceptionDetected |= IsMissingReference(homeScreenPrefab, typeof(HomeScreen), validationOutput);
        // The early access prefab is required here even though InstallBindings binds nothing to
        // it.
        exceptionDetected |= IsMissingReference(homeScreenEarlyAccess, typeof(HomeScreen), validationOutput);

        exceptionDetected |= IsMissingReference(modelTexturePrefab, typeof(HomeScreen_ModelTexture), validationOutput);


        if (exceptionDetected)
            throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Missing Settings: {validationOutput}");
    }


    /// <summary>
    /// Helper method for verifying a specific instance varibale has been set.
    /// If instance variable is null then the variable's type gets appended to the output.
    /// </summary>
    /// <param name="fieldReference"> Instance variable to verify. </param>
    /// <param name="type"> The variable type to add to the output. </param>
    /// <param name="sb"> String Builder. </param>
    private bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
    {
        // Plain object comparison, so Unity's overloaded null check for destroyed objects does not
        // apply here.
        if (fieldReference == null)
        {
            sb.Append(type.Name + ", ");

            return true;
        }

        return false;
    }

}
