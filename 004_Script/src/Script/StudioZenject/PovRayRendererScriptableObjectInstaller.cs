/*
 * Binds the configured POV-Ray application paths, plus a factory that builds a PovExporter from a
 * PovConfig. The serialized PovRayApplicationPaths object is bound directly as
 * IPovRayApplicationPaths unless another binding exists. Validate, run by Zenject validation,
 * checks only the root directory path and throws one ZenjectException naming it when it is unset.
 */
using System.Text;
using Script.Render;
using Studio.Common.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "PovRayRendererScriptableObjectInstaller", menuName = "Installers/PovRayRendererScriptableObjectInstaller")]
    public class PovRayRendererScriptableObjectInstaller : ScriptableObjectInstaller, IValidatable
    {        
        [Tooltip("Paths to POV Ray")]
        [SerializeField]
        public PovRayApplicationPaths PovRayApplicationPaths;

        public override void InstallBindings()
        {
            Container.Bind<IPovRayApplicationPaths>().FromInstance(PovRayApplicationPaths).AsSingle().IfNotBound();
            // Each factory call creates a new exporter; AsSingle shares one factory instance.
            Container.BindFactory<PovConfig, PovExporter, PovExporter_Factory>().AsSingle();
        }

        public void Validate()
        {
            //Keep track of missing references
            bool missingSetting = false;
            StringBuilder missingMemberNames = new StringBuilder();

            missingSetting |= IsMissingReference(PovRayApplicationPaths.RootDirectoryPathBase, nameof(PovRayApplicationPaths.RootDirectoryPathBase), missingMemberNames);

            //Throw an exception, if missing references.
            if (missingSetting)
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the Installer. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {missingMemberNames}");
            }
        }
        
        /// <summary>
        /// An unassigned reference or a null or empty Path counts as missing. The field name is
        /// appended followed by ", ", so the message for the one checked field ends in
        /// "RootDirectoryPathBase, ".
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
                return false;
            
            //Group all missing references together, seperate by a ,
            sb.Append(fieldName + ", ");
            return true;
        }
    }
}
