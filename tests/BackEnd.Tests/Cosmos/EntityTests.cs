/*
 * Tests BaseEntity through a small Order entity. Order passes its id to the base and guards its
 * quantity to the range 1 to 10 and its name against null or white space. The tests check the id,
 * the transient flag and the parameter names carried by the guard exceptions.
 */
using Cosmos.Domain.Entities;

namespace BackEnd.Tests.Cosmos;

public class EntityTests
{
    private sealed class Order : BaseEntity<int>
    {
        public Order(int id, int quantity, string name) : base(id)
        {
            // Together these two guards allow 1 to 10 inclusive: 10 is accepted below, while 0 and
            // 11 throw.
            ThrowIfLessThan(1, quantity, nameof(quantity));
            ThrowIfGreaterThan(10, quantity, nameof(quantity));
            ThrowIfNullOrWhiteSpace(name, nameof(name));
        }
    }

    [Fact]
    public void Entity_has_its_id_and_is_transient_without_one()
    {
        IEntity<int> saved = new Order(7, 10, "a");
        Assert.Equal(7, saved.Id);
        Assert.False(saved.IsTransient);
        // An id of 0, the default for int, makes the entity transient.
        Assert.True(new Order(0, 1, "a").IsTransient);
    }

    [Fact]
    public void Guards_reject_values_outside_their_limits()
    {
        Assert.Equal("quantity", Assert.Throws<ArgumentOutOfRangeException>(() => new Order(1, 0, "a")).ParamName);
        Assert.Equal("quantity", Assert.Throws<ArgumentOutOfRangeException>(() => new Order(1, 11, "a")).ParamName);
        // A name of only white space fails with ArgumentException, not the out-of-range exception
        // used for the quantity.
        Assert.Equal("name", Assert.Throws<ArgumentException>(() => new Order(1, 5, " ")).ParamName);
    }
}
