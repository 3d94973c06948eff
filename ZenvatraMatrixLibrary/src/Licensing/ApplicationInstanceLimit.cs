using System;
using System.Security;
using System.Xml;
using System.Collections;
using System.Runtime.CompilerServices;
#region License_00_003_SL

namespace Zenvatra.MatrixLibrary.Licensing {
	/// <summary>
	/// Each instance holds at most one slot per semaphore name; the static table shares handles
	/// across all instances in the AppDomain.
	/// </summary>
	[Serializable]
	internal class ApplicationInstanceLimit : LicenseLimit {
	#region Construction /////////////////////////////////////////////


	static ApplicationInstanceLimit() {
		ApplicationInstanceLimit.monitors = new Hashtable();
	}	
	

	/// <summary>
	/// Constructs a new instance of the class.
	/// </summary>
	public ApplicationInstanceLimit() {
		this.names = new ArrayList();
		this.allowedInstances = 1;

		// Slots still held at process exit are returned to the semaphores, even if Dispose was
		// never called.
		AppDomain.CurrentDomain.ProcessExit += new EventHandler(this.OnProcessExit);
	}


	private void OnProcessExit(object sender, EventArgs e) {
        // Releases once per handle in the shared table, which matches one acquired slot per name.
        foreach (IntPtr monitor in ApplicationInstanceLimit.monitors.Values) {
			int error = 0;
			NativeMethods.ReleaseSemaphore(monitor, 1, ref error);
		}

		// Clearing prevents a second release if Dispose runs afterwards.
		ApplicationInstanceLimit.monitors.Clear();
	}


	#endregion ///////////////////////////////////////////////////////


	#region Methods & Properties /////////////////////////////////////


	private ArrayList names;

	private string monitorName;

	private int allowedInstances;


	/// <summary>
	/// Releases the unmanaged resources used by the <see cref="ApplicationInstanceLimit"/>, and optionally 
	/// releases the managed resources.
	/// </summary>
	/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources,
	/// <c>false</c> to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing) {
		try {
			if (disposing) {
				// Only names this instance acquired are released, so slots held by other instances
				// stay taken.
				foreach (string name in this.names) {
					IntPtr monitor = (IntPtr)ApplicationInstanceLimit.monitors[name];
					int error = 0;
					NativeMethods.ReleaseSemaphore(monitor, 1, ref error);

					ApplicationInstanceLimit.monitors.Remove(name);
				}
			}
		}
		finally {
			base.Dispose(disposing);
		}
	}


	/// <summary>
	/// Retrieves a culture-specific description of the license condition.
	/// </summary>
	/// <value>A <see cref="string"/>.</value>
	public override string Description {
		get { return ResourceText.GetString("M_ApplicationLimitDescription"); }
	}


	/// <summary>
	/// Retrieves a culture-invariant system-level ID of a profile condition.
	/// </summary>
	/// <value>A <see cref="string"/>.</value>
	public override string TypeName {
		get { return "Application"; }
	}


	/// <summary>
	/// Gets or sets the number of allowed program instances.
	/// </summary>
	/// <value>The default value is 1.</value>
	public int AllowedInstances {
		get { return this.allowedInstances; }

		set {
			// Changing the limit after the semaphore exists does not change its maximum count; the
			// new value only affects semaphores created later.
			this.CheckWritable();

			if (this.allowedInstances != value) {
				this.allowedInstances = value;
				this.OnPropertyChanged("AllowedInstances");
			}
		}
	}


	/// <summary>
	/// Determines whether the condition is matched by the specified licensing context.
	/// </summary>
	/// <param name="context">The licensing context.</param>
	public override KeyFormat Validate(LicenseContext context) {
		if (this.AcquireInstanceSlot(context, true))
			return base.Validate(context);

		return KeyFormat.Out;
	}


	/// <summary>
	/// Determines whether the number of allowed instances isn't exceeded.
	/// </summary>
	/// <param name="context">The licensing context.</param>
	/// <param name="reportError">A value indicating whether to report an
	/// error, should one occur.</param>
	/// <returns><c>true</c> if the number of allowed instances isn't
	/// exceeded, <c>false</c> otherwise.</returns>
	protected bool AcquireInstanceSlot(LicenseContext context, bool reportError) {
		// The Global prefix makes the semaphore visible across sessions; the name is built once
		// and cached.
		if (this.monitorName == null)
			this.monitorName = String.Format("Global\\{0}.{1}", this.License.Value, this.Id);

		string name;

		// Under web hosting each site gets its own semaphore, so the limit counts per site instead
		// of per machine.
		if (!LicenseHelper.IsWebHosted())
			name = this.monitorName;
		else
			name = this.monitorName + '.' + System.Web.HttpContext.Current.Request.ServerVariables["INSTANCE_META_PATH"];

		IntPtr monitor;
		object m = ApplicationInstanceLimit.monitors[name];

		if (m == null) {
			// Initial and maximum count are both the allowed instances; for example with 3, three
			// waits succeed and the fourth times out.
			monitor = NativeMethods.CreateSemaphore(null, this.allowedInstances, this.allowedInstances, name);
			// If creation fails, opening an existing semaphore of the same name is tried; the
			// existing one keeps its own count.
			if (monitor.ToInt32() == -1)
				monitor = NativeMethods.OpenSemaphore(2, false, name);

			if (monitor.ToInt32() == -1) {
				context.AddError("E_CouldNotCreateApplicationMonitor", this);
				return false;
			}
		}
		else
			monitor = (IntPtr)m;

		// A name already held by this instance counts as success without taking a second slot, so
		// repeated validation is idempotent.
		if (!this.names.Contains(name)) {
			// A zero timeout never blocks: any result other than a timeout is taken as an acquired
			// slot.
			if (NativeMethods.WaitForSingleObject(monitor, 0) != 258 /* STATUS_WAIT_TIMEOUT */) {
				this.names.Add(name);
				ApplicationInstanceLimit.monitors[name] = monitor;
			}
			else {
				if (reportError)
					context.AddError("E_TooManyApplications", this);

				return false;
			}
		}

		return true;
	}


	private static Hashtable monitors;


	/// <summary>
	/// Reads the element from the XML node.
	/// </summary>
	/// <param name="reader">The XML reader.</param>
	protected override bool ReadXml(XmlReader reader) {
		string allowedInstances = reader.GetAttribute("allowedInstances");

		// A missing attribute means the default of one instance, matching WriteXml which omits it
		// for 1.
		if (allowedInstances == null)
			this.allowedInstances = 1;
		else
			this.allowedInstances = LicenseHelper.ParseInt(allowedInstances);

		return this.ReadElements(reader);
	}


	/// <summary>
	/// Writes the element to the XML writer.
	/// </summary>
	/// <param name="writer">The XML writer.</param>
	/// <param name="signing">A signing that can be used to validate
	/// the element.</param>
	protected override bool WriteXml(XmlWriter writer, ActivationPhase signing) {
		// The default is not written, keeping the XML minimal and round-tripping through ReadXml.
		if (this.allowedInstances != 1)
			writer.WriteAttributeString("allowedInstances", this.allowedInstances.ToString());

		return true;
	}
	#endregion ///////////////////////////////////////////////////////
}
} // EOF
#endregion // License
