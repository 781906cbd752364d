/*
 * Resource type over AllianceDatabase; all behaviour comes from the generic base.
 */
using MelriLor.FenbeLio;

public class AllianceResource : Resource<AllianceDatabase> {
}
