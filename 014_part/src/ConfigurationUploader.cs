/*
 * Forwards each UploadConfiguration call to Upload on a facade created together with the uploader.
 */
using Ellavan.PELVEVO.MSPHelper;

internal sealed class ConfigurationUploader {
    readonly MspAuditCoreConfigurationUploadFacade facade = new MspAuditCoreConfigurationUploadFacade();
    public ConfigurationUploader() {
    }
    public void UploadConfiguration() {
        this.facade.Upload();
    }
}
