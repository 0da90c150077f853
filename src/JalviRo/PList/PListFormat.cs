/*
 * One enum that chooses between binary and XML property-list format.
 */
using System.Xml;

namespace PList
{
	public enum PListFormat { Binary, Xml }
}
