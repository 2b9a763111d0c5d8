/*
 * Holds two static flags recording the collapsed state of tasks and mail.
 */
namespace K3Daten {
  public class LayoutOption {

    public static bool TaskCollapsed;
    public static bool MailCollapsed;

  }
}
