/*
 * Zenject placeholder factory producing UploadToMyModelsDialog instances.
 */
using Zenject;

public class UploadToMyModelsDialog_Factory : PlaceholderFactory<UploadToMyModelsDialog>
{
}
