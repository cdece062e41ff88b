/*
 * Exercises the model framework with small test models: a Node that records each update message it
 * observes and can run a callback on each, a subclass used for exact-type lookup, and an owner
 * that creates a child in its constructor. The tests build trees with Add and then check four
 * things: the order and stop rules of observer delivery, broadcasts that change observers while
 * they run, path and type lookup, and XML nested by internal name. Deep cloning is checked as
 * well. A last test covers unique name generation and engineering time text.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Agilent.BRARENIA.SPT.Tools;
using Xunit;

namespace Communication.Tests
{
	// The model framework (SPT.Tools) that every model rests on.
	public class FrameworkTests
	{
		/// <summary>
		/// Test model that is both persistable and an observer: UpdateMVC appends each message to
		/// Seen before running OnUpdate, so tests can check both what arrived and in which order
		/// observers were called.
		/// </summary>
		class Node : CagPersistableModelBase, IagObserver
		{
			public ArrayList Seen = new ArrayList();
			/// <summary>
			/// Optional hook run after each message is recorded; tests use it to log call order or
			/// to change observers and the tree while a broadcast runs.
			/// </summary>
			public Action OnUpdate;
			public int Value;
			public Node(string name) : base(name) { }
			public void UpdateMVC(object sender, object message) { Seen.Add(message); if (OnUpdate != null) OnUpdate(); }
			/// <summary>
			/// Copies only the name; the clone test's values can only arrive through
			/// ShallowAssignment, since nothing else copies Value.
			/// </summary>
			public override CagModelBase PolymorphicClone(bool bCopyModelData) { return new Node(m_strInternalModelName); }
			/// <summary>
			/// Value is copied before the base copy, so every subclass carries it; the casts assume
			/// both arguments are Node.
			/// </summary>
			public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs) { ((Node)lhs).Value = ((Node)rhs).Value; base.ShallowAssignment(lhs, rhs); }
			/// <summary>
			/// Writes only the Value element; the element named after the model and the children's
			/// elements come from the broadcast, as the expected XML in the persistence test shows.
			/// </summary>
			public override void PersistWithXML(XmlTextWriter writer) { writer.WriteElementString("Value", Value.ToString()); }
		}

		/// <summary>
		/// Adds nothing, so AccessChild can be shown to match the exact type rather than a base
		/// type.
		/// </summary>
		class DerivedNode : Node
		{
			public DerivedNode(string name) : base(name) { }
		}

		// Makes a child in its constructor, as many models do.
		class Owner : Node
		{
			/// <summary>
			/// PolymorphicClone runs this constructor, so every clone already has its own Made
			/// child; the clone test checks the result still has two children, not three.
			/// </summary>
			public Owner(string name) : base(name) { Add(new Node("Made")); }
			public override CagModelBase PolymorphicClone(bool bCopyModelData) { return new Owner(m_strInternalModelName); }
		}

		[Fact]
		public void ObserversAreToldOnceInOrderUntilTheyStop()
		{
			Node subject = new Node("Subject"), other = new Node("Other"), a = new Node("A"), b = new Node("B");
			a.StartObserving(subject);
			// The repeated subscription and the null subject are expected to leave a single entry,
			// so A is told once per update.
			a.StartObserving(subject);
			a.StartObserving(null);
			b.StartObserving(subject);
			// A also watches Other, which StopObservingAnyone must drop along with Subject.
			a.StartObserving(other);
			ArrayList order = new ArrayList();
			a.OnUpdate = () => order.Add("A");
			b.OnUpdate = () => order.Add("B");
			// Observers are told in the order they started observing: A, then B.
			subject.UpdateObservers(subject, new SagGlobalUpdate());
			Assert.Equal(new[] { "A", "B" }, order.ToArray());
			Assert.IsType<SagGlobalUpdate>(a.Seen[0]);

			b.StopObserving(subject);
			subject.UpdateObservers(subject, 1);
			// B holds only the global update, since it stopped before message 1.
			Assert.Single(b.Seen);
			a.StopObservingAnyone();
			subject.UpdateObservers(subject, 2);
			other.UpdateObservers(other, 3);
			// A holds the global update and message 1; messages 2 and 3 come after
			// StopObservingAnyone and add nothing.
			Assert.Equal(2, a.Seen.Count);

			// Removing a subtree stops its models observing, down to the grandchildren.
			Node root = new Node("Root"), child = new Node("Child"), grandchild = new Node("Grandchild");
			root.Add(child);
			child.Add(grandchild);
			grandchild.StartObserving(subject);
			root.RemoveModelTree(child);
			subject.UpdateObservers(subject, 4);
			Assert.Empty(grandchild.Seen);
			// The removed child is detached from its parent as well as from its subjects.
			Assert.Null(child.ParentModel);
			Assert.Equal(0, root.NumChildrenModels);
		}

		[Fact]
		public void DeliveryGoesOverCopiesWhileObserversAndChildrenChange()
		{
			Node root = new Node("Root"), child = new Node("Child"), grandchild = new Node("Grandchild");
			Node a = new Node("A"), b = new Node("B"), c = new Node("C"), d = new Node("D");
			root.Add(child);
			child.Add(grandchild);
			a.StartObserving(root);
			b.StartObserving(root);
			// D watches the grandchild, so a broadcast from the root must reach it by walking down
			// the tree.
			d.StartObserving(grandchild);
			// A stops and brings in C, and adds a child to the tree, while the broadcast runs.
			a.OnUpdate = () => { a.StopObserving(root); c.StartObserving(root); root.Add(new Node("New")); };
			// Delivery runs over a copy of the observer list taken before it starts: B still hears
			// message 1 though A changed the list, and C, added mid-run, is not told.
			root.BroadcastUpdateObservers(root, 1);
			Assert.Single(a.Seen);
			Assert.Single(b.Seen);
			Assert.Empty(c.Seen);
			Assert.Single(d.Seen);

			// The second broadcast sees the changes made during the first: A is gone, C now hears
			// it, and B and D get their second message.
			root.BroadcastUpdateObservers(root, 2);
			Assert.Single(a.Seen);
			Assert.Equal(2, b.Seen.Count);
			Assert.Single(c.Seen);
			Assert.Equal(2, d.Seen.Count);
		}

		[Fact]
		public void AccessFindsExactTypesAndRelativePaths()
		{
			Node app = new Node("ApplicationModel"), markers = new Node("MarkerCollectionModel"), measurements = new Node("MeasurementCollectionModel");
			Node measurement = new Node("MeasurementModel");
			DerivedNode derived = new DerivedNode("Derived");
			app.Add(derived);
			app.Add(markers);
			app.Add(measurements);
			measurements.Add(measurement);

			// The DerivedNode added first is skipped for typeof(Node), so the first plain Node
			// child, markers, is returned.
			Assert.Same(markers, app.AccessChild(typeof(Node), true));
			Assert.Same(derived, app.AccessChild(typeof(DerivedNode), true));
			Assert.Null(app.AccessChild(typeof(Owner), true));
			// Each ".." climbs one parent: MeasurementModel to MeasurementCollectionModel to
			// ApplicationModel, then down to MarkerCollectionModel.
			Assert.Same(markers, measurement.Access("../../MarkerCollectionModel", true));
			Assert.Same(measurement, markers.Access("../MeasurementCollectionModel/MeasurementModel", true));
			// With false the path resolves although the measurement has no children, so it is not
			// taken relative to the caller.
			Assert.Same(measurement, measurement.Access("MeasurementCollectionModel/MeasurementModel", false));
			Assert.Null(measurement.Access("../Missing", true));
			// Climbing above the root gives null rather than an exception.
			Assert.Null(app.Access("..", true));
		}

		[Fact]
		public void PersistedXmlNestsByInternalNameUnderTheParametersPath()
		{
			Node app = new Node("ApplicationModel"), viewers = new Node("ViewerCollectionModel"), viewer = new Node("ViewerModel");
			app.Add(viewers);
			// A plain CagModelBase child writes nothing; the expected string has no NotPersisted
			// element.
			app.Add(new CagModelBase("NotPersisted"));
			viewers.Add(viewer);
			viewer.Value = 7;
			StringWriter text = new StringWriter();
			// Default writer settings add no indentation, and no declaration is written, which the
			// exact string compare depends on.
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("ApplicationParameters");
			// Each persistable model opens an element named by its internal name, writes its own
			// Value, then its children, so the nesting mirrors the tree.
			app.BroadcastPersistWithXML(writer);
			writer.WriteEndElement();
			writer.Flush();

			Assert.Equal("<ApplicationParameters><ApplicationModel><Value>0</Value><ViewerCollectionModel><Value>0</Value>"
				+ "<ViewerModel><Value>7</Value></ViewerModel></ViewerCollectionModel></ApplicationModel></ApplicationParameters>", text.ToString());
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text.ToString());
			// The path starts at the ApplicationParameters element written above and names each
			// ancestor, so it works directly as an XPath into the saved document.
			Assert.Equal("ApplicationParameters/ApplicationModel/ViewerCollectionModel/ViewerModel", viewer.ApplicationParametersPath);
			Assert.Equal("7", doc.SelectSingleNode(viewer.ApplicationParametersPath + "/Value").InnerText);

			// The path follows the tree at each read.
			viewers.Remove(viewer);
			app.Add(viewer);
			Assert.Equal("ApplicationParameters/ApplicationModel/ViewerModel", viewer.ApplicationParametersPath);
		}

		[Fact]
		public void CloneModelTreeClonesChildrenWithoutDoublingConstructorMadeOnes()
		{
			Owner owner = new Owner("Owner");
			// ChildrenModels[0] is the child that Owner's constructor made.
			Node made = (Node)owner.ChildrenModels[0], extra = new Node("Extra"), grandchild = new Node("Grandchild");
			owner.Value = 1;
			made.Value = 2;
			grandchild.Value = 3;
			owner.Add(extra);
			extra.Add(grandchild);

			// The clone's constructor makes its own Made child; the copy must fill that child
			// instead of adding another, which the count of 2 and the copied Value of 2 check.
			Owner clone = (Owner)owner.CloneModelTree();
			Assert.Equal(1, clone.Value);
			Assert.Equal(2, clone.NumChildrenModels);
			Node cloneMade = (Node)clone.ChildrenModels[0], cloneExtra = (Node)clone.ChildrenModels[1];
			Assert.Equal(2, cloneMade.Value);
			Assert.Equal("Extra", cloneExtra.ModelName);
			// Children are new objects whose parent links point into the clone, down to the
			// grandchild.
			Assert.NotSame(extra, cloneExtra);
			Assert.Same(clone, cloneExtra.ParentModel);
			Node cloneGrandchild = (Node)cloneExtra.ChildrenModels[0];
			Assert.NotSame(grandchild, cloneGrandchild);
			Assert.Equal(3, cloneGrandchild.Value);
			Assert.Same(cloneExtra, cloneGrandchild.ParentModel);
		}

		// Viewer names (CagViewerCollectionModel) and marker/measurement time text.
		[Fact]
		public void UniqueNamesAndEngineeringTimes()
		{
			CagUniqStrList names = new CagUniqStrList();
			names.BaseName = "Listing-";
			// CreateUniqName takes the lowest free number and records it: 1, then 3 past the
			// inserted 2, then 1 again once removed, then 4.
			Assert.Equal("Listing-1", names.CreateUniqName());
			names.Insert("Listing-2");
			Assert.Equal("Listing-3", names.CreateUniqName());
			names.Remove("Listing-1");
			Assert.Equal("Listing-1", names.CreateUniqName());
			Assert.Equal("Listing-4", names.CreateUniqName());

			// Input is in nanoseconds; below 1000 it prints whole, otherwise it scales by 1000 per
			// step to us, ms or s with three decimals and keeps the sign: 1500 gives 1.500 us,
			// -2500000 gives -2.500 ms.
			Assert.Equal("999 ns", CagStringUtils.EngineeringTimeFormat(999));
			Assert.Equal("1.500 us", CagStringUtils.EngineeringTimeFormat(1500));
			Assert.Equal("-2.500 ms", CagStringUtils.EngineeringTimeFormat(-2500000));
			Assert.Equal("3.000 s", CagStringUtils.EngineeringTimeFormat(3000000000));
		}
	}
}
