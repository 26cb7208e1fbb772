Vue.createApp({
    setup() {
        const mainGridRef = Vue.ref(null);
        const mainModalRef = Vue.ref(null);
        const customerIdRef = Vue.ref(null);
        const { state, handler } = useListPage({
            url: '/api/customer-contacts',
            title: 'Customer Contact',
            blank: { id: 0, name: '', number: '', phoneNumber: '', emailAddress: '', jobTitle: '', customerId: null, description: '' },
            columns: [
                { title: 'Number', field: 'number' },
                { title: 'Name', field: 'name' },
                { title: 'Job Title', field: 'jobTitle' },
                { title: 'Customer', field: 'customerId' },
                { title: 'Phone Number', field: 'phoneNumber' },
                { title: 'Email Address', field: 'emailAddress' }
            ],
            gridRef: mainGridRef,
            modalRef: mainModalRef,
            lookups: { customerId: ['/api/lookups/customers', customerIdRef] }
        });
        return { mainGridRef, mainModalRef, customerIdRef, state, handler };
    }
}).mount('#app');
