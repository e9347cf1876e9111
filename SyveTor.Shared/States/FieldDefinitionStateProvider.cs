/*
 * Keeps an in-memory list of field definitions, each keyed by identifier and field target, and
 * answers lookups about them. Definitions enter only through UpdateDefinition, which replaces any
 * earlier entry with the same key. Every IsRequired overload ends in the string-and-target lookup:
 * the Type overload maps an entity type to a target, and the expression overloads turn a property
 * selector into an identifier.
 */
using System.Linq.Expressions;
using System.Reflection;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;


namespace SyveTor.Shared.States
{
    public class FieldDefinitionStateProvider
    {
        /// <summary>
        /// Holds at most one definition per identifier and target pair, because UpdateDefinition
        /// removes the match before adding.
        /// </summary>
        private readonly IList<EditFieldDto> _definitions;
        public IEnumerable<string> CheckboxValidValues => ChkBoxValidValues;
        private static readonly IEnumerable<string> ChkBoxValidValues = new List<string>() { "true", "false"};
        public FieldDefinitionStateProvider()
        {
            _definitions = new List<EditFieldDto>();
        }
        public void UpdateDefinition(EditFieldDto definition)
        {
            var existingItem = _definitions.FirstOrDefault(p => p.Identifier == definition.Identifier && p.FieldTarget == definition.FieldTarget);
            if (existingItem != null)
            {
                _definitions.Remove(existingItem);
            }

            _definitions.Add(definition);
        }
        public IEnumerable<EditFieldDto> GetFreeFields(FieldTarget target)
        {
            // Deferred query over the live list: it is evaluated when enumerated, so it sees
            // definitions added or replaced after the call.
            return _definitions.Where(p => p.FieldTarget == target && p.IsFreeField && p.Type != Entities.FieldType.Internal);
        }
        public bool IsRequired(string identifier, FieldTarget target)
        {
            // Inactive definitions are ignored, and when no active one matches, FirstOrDefault
            // yields false, so unknown fields count as optional.
            return _definitions.Where(p => p.IsActive && p.Identifier == identifier && p.FieldTarget == target).Select(p => p.IsRequired).FirstOrDefault();
        }
        public bool IsRequired(string identifier, Type type)
        {
            FieldTarget target;
            // Types are matched exactly, so a subclass of Person, Company or Event is not mapped
            // and ends in the exception.
            if (type == typeof(Person))
            {
                target = FieldTarget.Person;
            }
            else
            {
                if (type == typeof(Company))
                {
                    target = FieldTarget.Company;
                }
                else
                {
                    if (type == typeof(Event))
                    {
                        target = FieldTarget.Event;
                    }
                    else
                    {
                        throw new InvalidDataException();
                    }
                }
            }
            return IsRequired(identifier, target);
        }
        public FieldType FieldType(string identifier, FieldTarget target)
        {
            // Unlike IsRequired, this does not filter on IsActive; with no match it returns the
            // enum's default value.
            return _definitions.Where(p => p.Identifier == identifier && p.FieldTarget == target).Select(p => p.Type).FirstOrDefault();
        }
        public string GetFieldName(string identifier, FieldTarget target)
        {
            return _definitions.Where(p => p.FieldTarget == target && p.Identifier == identifier).Select(p => p.Name).FirstOrDefault();
        }


        public bool IsRequired<TSource, TProperty>(Expression<Func<TSource, TProperty>> propertyLambda, FieldTarget target)
        {
            Type type = typeof(TSource);

            // A selector whose result is converted, for example boxed to object, has a
            // UnaryExpression body and is rejected here.
            var member = propertyLambda.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException($"Expression '{propertyLambda}' refers to a method, not a property.");
            }

            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
            {
                throw new ArgumentException($"Expression '{propertyLambda}' refers to a field, not a property.");
            }

            var reflectedType = propInfo.ReflectedType;
            if (reflectedType != null && (type != reflectedType && !type.IsSubclassOf(reflectedType)))
            {
                throw new ArgumentException($"Expression '{propertyLambda}' refers to a property that is not from type {type}.");
            }

            // For p => p.Name on a property declared by Person, the identifier looked up is
            // "Person.Name"; an inherited property uses the declaring base class name instead.
            return IsRequired(propInfo, target);
        }

        public bool IsRequired<TSource, TProperty>(TSource source, Expression<Func<TSource, TProperty>> propertyLambda, FieldTarget target)
        {
            // The source argument is not read; it only lets the compiler infer TSource from an
            // instance.
            return IsRequired(propertyLambda, target);
        }

        private bool IsRequired(MemberInfo property, FieldTarget target)
        {
            var identifier = property.DeclaringType?.Name + "." + property.Name;
            return IsRequired(identifier, target);
        }
    }
}
