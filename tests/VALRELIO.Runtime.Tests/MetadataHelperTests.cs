/*
 * Checks two metadata helpers. One reads a root object's full name and type from a metadata file
 * name. The other walks an IOwnerAware chain to find an owner of a requested type.
 */
using System;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Utils;
using Xunit;

namespace VALRELIO.Runtime.Tests
{
    public class MetadataHelperTests
    {
        /// <summary>
        /// Minimal owner-aware node for building a chain leaf → middle → root by hand.
        /// </summary>
        private class Node : IOwnerAware
        {
            public string Name;
            public IOwnerAware Owner { get; set; }
            public string MemberName { get; set; }
            public string ObjectPath { get { return Name; } }
        }

        [Fact]
        public void RootObjectTypeHelperReadsFileNames()
        {
            // The file name is the full name followed by ".metadata." and the type; here the
            // suffix is in mixed case while GetExtension returns lower case.
            string file = System.IO.Path.Combine("dir", "Demo.Order.metadata.Entity");
            Assert.True(RootObjectTypeHelper.IsMetadataFile(file));
            Assert.Equal(RootObjectType.Entity, RootObjectTypeHelper.GetRootObjectType(file));
            Assert.Equal("Demo.Order", RootObjectTypeHelper.GetRootObjectFullName(file));
            Assert.Equal(".metadata.bizform", RootObjectType.BizForm.GetExtension());
            Assert.Contains(".metadata.namedsql", RootObjectTypeHelper.Extensions);

            // A name without a metadata extension is rejected: false, null name, and an
            // ArgumentException (or subclass) for the type.
            Assert.False(RootObjectTypeHelper.IsMetadataFile("Demo.Order.xml"));
            Assert.Null(RootObjectTypeHelper.GetRootObjectFullName("Demo.Order.xml"));
            Assert.ThrowsAny<ArgumentException>(() => RootObjectTypeHelper.GetRootObjectType("Demo.Order.xml"));
        }

        [Fact]
        public void GetParentWalksTheOwners()
        {
            RootMetadataObject root = new RootMetadataObject { Name = "Root" };
            Node middle = new Node { Name = "middle", Owner = root };
            Node leaf = new Node { Name = "leaf", Owner = middle };

            // The walk starts at the object itself, so asking for Node returns leaf and not
            // middle.
            Assert.Same(root, leaf.GetParent<RootMetadataObject>());
            Assert.Same(leaf, leaf.GetParent<Node>());
            Assert.Same(middle, leaf.GetParent<Node>(node => node.Name == "middle"));
            // The Type overload also matches an interface that the owner implements.
            Assert.Same(root, leaf.GetParent(typeof(IRootMetadataObject)));
            Assert.Null(leaf.GetParent<Node>(node => node.Name == "none"));
            // When no object on the chain matches, null is returned instead of throwing.
            Assert.Null(leaf.GetParent(typeof(string)));
        }
    }
}
