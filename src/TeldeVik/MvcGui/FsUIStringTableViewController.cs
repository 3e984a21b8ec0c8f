/*
 * Concrete generic table view controller for lists of strings.
 */
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUIStringTableViewController : FsUIGenericTableViewController<string>
	{
	}
}
