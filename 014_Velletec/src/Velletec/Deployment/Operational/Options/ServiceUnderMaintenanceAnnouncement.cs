namespace Velletec.Deployment.Operational.Options;

/// <summary>
/// Service Under Maintenance Announcement.
/// </summary>
public class ServiceUnderMaintenanceAnnouncement : AbstractServiceAnnouncement {

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="title">title.</param>
  /// <param name="text">text.</param>
  public ServiceUnderMaintenanceAnnouncement( string title, string text ) : base( title, text ) {
  } // ServiceUnderMaintenanceAnnouncement

} // Options ServiceUnderMaintenanceAnnouncement
